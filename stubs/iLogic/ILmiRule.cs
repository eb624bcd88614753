// Stand-in for the rules engine (namespace iLogic): a rule, as part 002 reads and writes it.
namespace iLogic
{
    public interface ILmiRule
    {
        string Name { get; }

        /// <summary>The rule's code, the text that runs.</summary>
        string RuleText { get; set; }

        /// <summary>Sets the code as it is, as a text rule holds it.</summary>
        string RawRuleText { set; }

        /// <summary>The blocks of a Codeblocks rule; empty for a text rule.</summary>
        string CodeblocksData { get; set; }

        /// <summary>Drops the parameter sets the engine read from the rule's code.</summary>
        void ClearParamSets();
    }
}

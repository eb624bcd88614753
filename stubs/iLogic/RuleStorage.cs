// Stand-in for the rules engine (namespace iLogic): the rules stored in a document. The engine keeps
// them in the document's add-in data, under "iLogicRules" in the in-memory host's document file:
//   { "AddInData": { "iLogicRules": [ { "Name": "Rule0", "Text": "...", "CodeblocksData": "..." } ] } }
// so that the host's transactions undo and redo them. A rule object reads and writes what the
// document stores under its name (nothing once the rule is gone). Rule names are compared without case.
using System;
using System.Linq;
using Inventor;
using Newtonsoft.Json.Linq;

namespace iLogic
{
    public class RuleStorage
    {
        private const string SectionName = "iLogicRules";

        public class RuleInDocument : ILmiRule
        {
            internal RuleInDocument(Document document, JObject stored)
            {
                Document = document;
                Name = (string)stored["Name"];
            }

            public Document Document { get; }

            public string Name { get; internal set; }

            public string RuleText
            {
                get { return Read("Text"); }
                set { Store("Text", value); }
            }

            public string RawRuleText
            {
                set { RuleText = value; }
            }

            public string CodeblocksData
            {
                get { return Read("CodeblocksData"); }
                set { Store("CodeblocksData", value); }
            }

            /// <summary>The stand-in reads no parameter sets from the code, so there are none to drop.</summary>
            public void ClearParamSets()
            {
            }

            private string Read(string key)
            {
                return (string)new DocumentRuleList(Document).Find(Name)?[key] ?? string.Empty;
            }

            private void Store(string key, string value)
            {
                JObject stored = new DocumentRuleList(Document).Find(Name)
                    ?? throw new InvalidOperationException($"The rule '{Name}' is no longer in the document.");
                stored[key] = value;
            }
        }

        public class DocumentRuleList
        {
            private readonly Document _document;

            public DocumentRuleList(Document document)
            {
                _document = document;
            }

            private JArray Stored
            {
                get
                {
                    JObject data = ((Inventor.InMemory.Document)_document).AddInData;
                    return data[SectionName] as JArray ?? (JArray)(data[SectionName] = new JArray());
                }
            }

            internal JObject Find(string name)
            {
                return Stored.Children<JObject>().FirstOrDefault(r => string.Equals((string)r["Name"], name, StringComparison.OrdinalIgnoreCase));
            }

            public bool NameIsUsed(string name)
            {
                return Find(name) != null;
            }

            /// <summary>The rule as the document holds it now; null when it is no longer there.</summary>
            public RuleInDocument GetRule(string name)
            {
                JObject stored = Find(name);
                return stored == null ? null : new RuleInDocument(_document, stored);
            }

            public ILmiRule ReloadRule(RuleInDocument rule)
            {
                return GetRule(rule.Name);
            }

            public RuleInDocument AddRule(string name, string text, string codeblocksData)
            {
                if (NameIsUsed(name))
                    throw new ArgumentException($"A rule named '{name}' is already in the document.");
                var stored = new JObject { ["Name"] = name, ["Text"] = text, ["CodeblocksData"] = codeblocksData };
                Stored.Add(stored);
                return new RuleInDocument(_document, stored);
            }

            public void RenameRule(RuleInDocument rule, string newName)
            {
                if (NameIsUsed(newName))
                    throw new ArgumentException($"A rule named '{newName}' is already in the document.");
                Find(rule.Name)["Name"] = newName;
                rule.Name = newName;
            }

            public void RemoveRule(RuleInDocument rule)
            {
                Find(rule.Name)?.Remove();
            }
        }

        public static class RuleInDocumentForEqualsTest
        {
            /// <summary>Two rules are equal when they are the same rule of the same document.</summary>
            public static bool RulesAreEqual(ILmiRule rule1, ILmiRule rule2)
            {
                if (rule1 is RuleInDocument inDocument1 && rule2 is RuleInDocument inDocument2)
                    return inDocument1.Document == inDocument2.Document
                        && string.Equals(inDocument1.Name, inDocument2.Name, StringComparison.OrdinalIgnoreCase);
                return ReferenceEquals(rule1, rule2);
            }
        }
    }
}

// Stand-in for the CAD host: the parameters of a part, an assembly (on its ComponentDefinition) or
// a drawing, kept in the document file's JSON, e.g.
//   "Parameters": { "Model": [ { "Name": "d0", "Expression": "10 mm", "Units": "mm" } ],
//                   "User": [ { "Name": "Width", "Expression": "d0 * 2", "Units": "mm", "IsKey": true } ],
//                   "Reference": [ { "Name": "d1", "Expression": "5 mm", "Units": "mm" } ] }
// An expression holds numbers (a number may be followed by its units), parameter names, + - * / ^
// and brackets. Values are in the host's database units: centimetres and radians. A number whose
// units are not given takes the parameter's units. Boolean parameters ("Units": "Boolean") hold
// True or False. A parameter that another expression uses cannot be deleted; renaming one renames
// it in the expressions that use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Parameters : Inventor.Parameters
    {
        private const string BooleanUnits = "Boolean";

        /// <summary>Each unit's size in database units (centimetres, radians).</summary>
        private static readonly Dictionary<string, double> UnitSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["mm"] = 0.1, ["cm"] = 1, ["m"] = 100, ["in"] = 2.54, ["ft"] = 30.48,
            ["deg"] = Math.PI / 180, ["rad"] = 1, ["ul"] = 1,
        };

        [JsonProperty("Model")]
        private readonly List<ModelParameter> model = new List<ModelParameter>();

        [JsonProperty("User")]
        internal readonly List<UserParameter> user = new List<UserParameter>();

        [JsonProperty("Reference")]
        private readonly List<ReferenceParameter> reference = new List<ReferenceParameter>();

        private IEnumerable<Parameter> All => model.Cast<Parameter>().Concat(user).Concat(reference);

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var parameter in All)
                parameter.Owner = this;
        }

        public int Count => All.Count();

        /// <summary>The parameter of that name, or at that 1-based place; a missing one fails.</summary>
        public Inventor.Parameter this[object Index] =>
            Index is int place ? All.ElementAt(place - 1) : Find(All, (string)Index);

        public Inventor.UserParameters UserParameters => new UserParameters(this);

        /// <summary>The expression's value in database units, for a parameter of those units.</summary>
        public object GetValueFromExpression(string Expression, object UnitsSpecifier) =>
            Evaluate(Expression, UnitsName(UnitsSpecifier), new HashSet<string>());

        public IEnumerator GetEnumerator() => All.ToList().GetEnumerator();

        internal static T Find<T>(IEnumerable<T> parameters, string name) where T : Parameter =>
            parameters.FirstOrDefault(parameter => parameter.Name == name) ?? throw new ArgumentException($"No parameter is named '{name}'.");

        internal static string UnitsName(object unitsSpecifier) =>
            unitsSpecifier is UnitsTypeEnum.kBooleanUnits ? BooleanUnits : (string)unitsSpecifier;

        /// <summary>Adds a user parameter; a name that a parameter has already fails.</summary>
        internal UserParameter Add(string name, string expression, string units)
        {
            if (All.Any(parameter => parameter.Name == name))
                throw new ArgumentException($"A parameter is named '{name}' already.");
            var parameter = new UserParameter { Name = name, Units = units, Owner = this };
            parameter.Expression = expression;
            user.Add(parameter);
            return parameter;
        }

        internal static string Format(double databaseValue, string units) =>
            units == BooleanUnits ? databaseValue.ToString(CultureInfo.InvariantCulture)
            : (databaseValue / UnitSize(units)).ToString("0.########", CultureInfo.InvariantCulture) + " " + units;

        /// <summary>
        /// Only the units listed in UnitSizes are known in this stub, and any other units name
        /// throws here. The host accepts many more units, such as masses or compound units like
        /// "mm^2".
        /// </summary>
        private static double UnitSize(string units) =>
            UnitSizes.TryGetValue(units ?? "", out var size) ? size : throw new ArgumentException($"Unknown units '{units}'.");

        private static Regex NameIn(string name) => new Regex($@"(?<![\w.]){Regex.Escape(name)}(?!\w)");

        /// <summary>Fails when another parameter's expression uses the parameter.</summary>
        internal void Delete(UserParameter parameter)
        {
            var dependent = All.FirstOrDefault(other => other != parameter && NameIn(parameter.Name).IsMatch(other.Expression ?? ""));
            if (dependent != null)
                throw new InvalidOperationException($"The parameter '{parameter.Name}' is used by '{dependent.Name}'.");
            user.Remove(parameter);
        }

        /// <summary>Renames the parameter in the expressions that use it; a name that is taken fails.</summary>
        internal void Rename(Parameter parameter, string newName)
        {
            if (All.Any(other => other != parameter && other.Name == newName))
                throw new ArgumentException($"A parameter is named '{newName}' already.");
            foreach (var other in All)
                other.SetExpression(NameIn(parameter.Name).Replace(other.Expression ?? "", newName));
        }

        /// <summary>The value of the expression in database units, or a bool for boolean units.</summary>
        internal object Evaluate(string expression, string units, HashSet<string> evaluating)
        {
            if (units == BooleanUnits)
                return bool.Parse(expression.Trim());
            var reader = new ExpressionReader(expression, this, units, evaluating);
            var (value, dimensioned) = reader.Sum();
            reader.End();
            return dimensioned ? value : value * UnitSize(units);
        }

        /// <summary>Reads an expression; each value carries whether it has units of its own.</summary>
        private sealed class ExpressionReader
        {
            private readonly string text;
            private readonly Parameters parameters;
            private readonly string units;
            private readonly HashSet<string> evaluating;
            private int position;

            public ExpressionReader(string text, Parameters parameters, string units, HashSet<string> evaluating)
            {
                this.text = text ?? "";
                this.parameters = parameters;
                this.units = units;
                this.evaluating = evaluating;
            }

            public void End()
            {
                if (Peek() != '\0')
                    throw Error();
            }

            public (double, bool) Sum()
            {
                var left = Product();
                while (Peek() == '+' || Peek() == '-')
                {
                    var sign = text[position++] == '+' ? 1 : -1;
                    var right = Product();
                    // a number without units beside one with units takes the parameter's units
                    if (left.Item2 != right.Item2)
                        (left, right) = (Dimensioned(left), Dimensioned(right));
                    left = (left.Item1 + sign * right.Item1, left.Item2);
                }
                return left;
            }

            private (double, bool) Dimensioned((double, bool) value) => value.Item2 ? value : (value.Item1 * UnitSize(units), true);

            private (double, bool) Product()
            {
                var left = Power();
                while (Peek() == '*' || Peek() == '/')
                {
                    var multiply = text[position++] == '*';
                    var right = Power();
                    left = multiply
                        ? (left.Item1 * right.Item1, left.Item2 || right.Item2)
                        : (left.Item1 / right.Item1, left.Item2 && !right.Item2);
                }
                return left;
            }

            private (double, bool) Power()
            {
                if (Peek() == '-' || Peek() == '+')
                {
                    var sign = text[position++] == '-' ? -1 : 1;
                    var value = Power();
                    return (sign * value.Item1, value.Item2);
                }
                var basis = Primary();
                if (Peek() != '^')
                    return basis;
                position++;
                return (Math.Pow(basis.Item1, Power().Item1), basis.Item2);
            }

            private (double, bool) Primary()
            {
                var next = Peek();
                if (next == '(')
                {
                    position++;
                    var value = Sum();
                    if (Peek() != ')')
                        throw Error();
                    position++;
                    return value;
                }
                if (char.IsDigit(next) || next == '.')
                {
                    var number = Regex.Match(text.Substring(position), @"^\d*\.?\d+(?:[eE][-+]?\d+)?");
                    position += number.Length;
                    var value = double.Parse(number.Value, CultureInfo.InvariantCulture);
                    var start = position;
                    var unit = Word();
                    if (unit != "" && UnitSizes.ContainsKey(unit))
                        return (value * UnitSizes[unit], true);
                    position = start;
                    return (value, false);
                }
                // Here any word that is not a number's unit is read as a parameter name. A
                // function call such as sin(d0) or sqrt(d0), which the host's expressions allow,
                // therefore fails in this stub, because no parameter has that name.
                var name = Word();
                if (name == "")
                    throw Error();
                if (!evaluating.Add(name))
                    throw new ArgumentException($"The parameter '{name}' is defined by itself.");
                var parameter = Find(parameters.All, name);
                var result = parameters.Evaluate(parameter.Expression, parameter.Units, evaluating);
                evaluating.Remove(name);
                return (Convert.ToDouble(result, CultureInfo.InvariantCulture), parameter.Units != "ul");
            }

            private string Word()
            {
                Peek();
                var word = Regex.Match(text.Substring(position), @"^[A-Za-z_]\w*").Value;
                position += word.Length;
                return word;
            }

            private char Peek()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
                return position < text.Length ? text[position] : '\0';
            }

            private Exception Error() => new ArgumentException($"The expression '{text}' cannot be read at position {position + 1}.");
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class Parameter : Inventor.Parameter
    {
        private string name;
        private string expression;

        internal Parameters Owner { get; set; }

        [JsonProperty]
        public string Name
        {
            get => name;
            set
            {
                Owner?.Rename(this, value);
                name = value;
            }
        }

        /// <summary>The expression; one that cannot be evaluated is refused.</summary>
        [JsonProperty]
        public string Expression
        {
            get => expression;
            set
            {
                var previous = expression;
                expression = value;
                try
                {
                    Owner?.Evaluate(value, Units, new HashSet<string> { Name });
                }
                catch
                {
                    expression = previous;
                    throw;
                }
            }
        }

        internal void SetExpression(string value) => expression = value;

        [JsonProperty]
        public string Units { get; set; } = "cm";

        [JsonProperty]
        public string Comment { get; set; } = "";

        [JsonProperty]
        public int Precision { get; set; } = 2;

        [JsonProperty]
        public bool IsKey { get; set; }

        [JsonProperty]
        public bool ExposedAsProperty { get; set; }

        [JsonProperty]
        public ModelValueTypeEnum ModelValueType { get; set; }

        [JsonProperty]
        public ParameterDisplayFormatEnum DisplayFormat { get; set; }

        [JsonProperty]
        public ActionTypeEnum DisabledActionTypes { get; set; }

        public object Value => Owner.Evaluate(Expression, Units, new HashSet<string> { Name });
    }

    public partial class ModelParameter : Parameter
    {
    }

    public partial class ReferenceParameter : Parameter, Inventor.ReferenceParameter
    {
    }

    public partial class UserParameter : Parameter, Inventor.UserParameter
    {
        /// <summary>Deletes the parameter; one that another expression uses cannot be deleted.</summary>
        public void Delete() => Owner.Delete(this);
    }

    public partial class UserParameters : Inventor.UserParameters
    {
        private readonly Parameters parameters;

        public UserParameters(Parameters parameters) => this.parameters = parameters;

        public Inventor.UserParameter this[object Index] =>
            Index is int place ? parameters.user[place - 1] : Parameters.Find(parameters.user, (string)Index);

        /// <summary>Adds a parameter of the value in database units (or a bool, for boolean units).</summary>
        public Inventor.UserParameter AddByValue(string Name, object Value, object UnitsSpecifier)
        {
            var units = Parameters.UnitsName(UnitsSpecifier);
            return parameters.Add(Name, Value is bool flag ? flag.ToString() : Parameters.Format(Convert.ToDouble(Value, CultureInfo.InvariantCulture), units), units);
        }

        public Inventor.UserParameter AddByExpression(string Name, string Expression, object UnitsSpecifier) =>
            parameters.Add(Name, Expression, Parameters.UnitsName(UnitsSpecifier));

        public IEnumerator GetEnumerator() => parameters.user.ToList().GetEnumerator();
    }
}

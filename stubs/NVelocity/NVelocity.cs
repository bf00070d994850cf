// Stand-in for NVelocity (not served anywhere): the engine, context and template members that the
// site's VelocityView calls, and the part of the template language that the site's .vm files use:
// $x, $!x, ${x}, .Property and dictionary-key chains, #foreach($i in $list) (with $velocityCount),
// #if/#elseif/#else/#end (truth, ==, !=, !, &&, ||), #parse('name') and ## comments. A #parse name
// that begins with '/' is taken from the application's root, as Server.MapPath takes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Commons.Collections;
using NVelocity.App;
using NVelocity.Context;

namespace Commons.Collections
{
    public class ExtendedProperties : Hashtable
    {
    }
}

namespace NVelocity.Context
{
    public interface IContext
    {
        object Put(string key, object value);
        object Get(string key);
        bool ContainsKey(object key);
    }
}

namespace NVelocity
{
    public class VelocityContext : IContext
    {
        private readonly Hashtable values;

        public VelocityContext() : this(new Hashtable(StringComparer.InvariantCultureIgnoreCase))
        {
        }

        public VelocityContext(Hashtable values)
        {
            this.values = values;
        }

        public object Put(string key, object value)
        {
            object old = values[key];
            values[key] = value;
            return old;
        }

        public object Get(string key)
        {
            return values[key];
        }

        public bool ContainsKey(object key)
        {
            return values.ContainsKey(key);
        }
    }

    public class Template
    {
        private readonly List<Node> nodes;
        private readonly VelocityEngine engine;

        internal Template(VelocityEngine engine, string text)
        {
            this.engine = engine;
            int position = 0;
            string end;
            nodes = Parser.Block(text, ref position, out end);
            if (end != null) throw new FormatException("#" + end + " without its #if or #foreach");
        }

        public void Merge(IContext context, TextWriter writer)
        {
            Render(nodes, new Scope(context, null), writer);
        }

        internal void Render(Scope scope, TextWriter writer)
        {
            Render(nodes, scope, writer);
        }

        internal void Render(List<Node> block, Scope scope, TextWriter writer)
        {
            foreach (Node node in block) node.Render(this, scope, writer);
        }

        internal VelocityEngine Engine { get { return engine; } }
    }

    /// <summary>The context with the variables of the #foreach loops around a place.</summary>
    internal class Scope
    {
        private readonly IContext context;
        private readonly Scope parent;
        private readonly Dictionary<string, object> locals = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        public Scope(IContext context, Scope parent)
        {
            this.context = context;
            this.parent = parent;
        }

        public void Set(string name, object value) { locals[name] = value; }

        public bool TryGet(string name, out object value)
        {
            if (locals.TryGetValue(name, out value)) return true;
            if (parent != null) return parent.TryGet(name, out value);
            value = context.Get(name);
            return value != null || context.ContainsKey(name);
        }

        public IContext Context { get { return context; } }
    }

    internal abstract class Node
    {
        public abstract void Render(Template template, Scope scope, TextWriter writer);
    }

    internal class TextNode : Node
    {
        public string Text;

        public override void Render(Template template, Scope scope, TextWriter writer) { writer.Write(Text); }
    }

    /// <summary>A reference: $a.b.c; unresolved it shows as written, or as nothing in the $! form.</summary>
    internal class Reference : Node
    {
        public string Source;
        public bool Silent;
        public string[] Path;

        public object Value(Scope scope, out bool found)
        {
            object value;
            found = scope.TryGet(Path[0], out value);
            for (int i = 1; i < Path.Length && found; i++)
                value = Member(value, Path[i], out found);
            return value;
        }

        private static object Member(object target, string name, out bool found)
        {
            found = false;
            if (target == null) return null;
            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                    if (string.Equals(Convert.ToString(entry.Key), name, StringComparison.OrdinalIgnoreCase)) { found = true; return entry.Value; }
                return null;
            }
            IDictionary<string, object> generic = target as IDictionary<string, object>;
            if (generic != null)
            {
                foreach (KeyValuePair<string, object> entry in generic)
                    if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase)) { found = true; return entry.Value; }
                return null;
            }
            IDictionary<string, string> strings = target as IDictionary<string, string>;
            if (strings != null)
            {
                foreach (KeyValuePair<string, string> entry in strings)
                    if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase)) { found = true; return entry.Value; }
                return null;
            }
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0) { found = true; return property.GetValue(target, null); }
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field != null) { found = true; return field.GetValue(target); }
            return null;
        }

        public override void Render(Template template, Scope scope, TextWriter writer)
        {
            bool found;
            object value = Value(scope, out found);
            if (found && value != null) writer.Write(Convert.ToString(value, CultureInfo.CurrentCulture));
            else if (!Silent) writer.Write(Source);
        }
    }

    internal class Foreach : Node
    {
        public string Variable;
        public Expression List;
        public List<Node> Body;

        public override void Render(Template template, Scope scope, TextWriter writer)
        {
            IEnumerable items = List.Evaluate(scope) as IEnumerable;
            if (items == null || items is string) return;
            int count = 0;
            foreach (object item in items)
            {
                Scope inner = new Scope(scope.Context, scope);
                inner.Set(Variable, item);
                inner.Set("velocityCount", ++count);
                template.Render(Body, inner, writer);
            }
        }
    }

    internal class If : Node
    {
        public List<KeyValuePair<Expression, List<Node>>> Branches = new List<KeyValuePair<Expression, List<Node>>>();
        public List<Node> Else;

        public override void Render(Template template, Scope scope, TextWriter writer)
        {
            foreach (KeyValuePair<Expression, List<Node>> branch in Branches)
                if (Expression.IsTrue(branch.Key.Evaluate(scope))) { template.Render(branch.Value, scope, writer); return; }
            if (Else != null) template.Render(Else, scope, writer);
        }
    }

    internal class Parse : Node
    {
        public Expression Name;

        public override void Render(Template template, Scope scope, TextWriter writer)
        {
            template.Engine.GetTemplate(Convert.ToString(Name.Evaluate(scope))).Render(scope, writer);
        }
    }

    /// <summary>An #if condition or a directive's argument.</summary>
    internal class Expression
    {
        public Func<Scope, object> Evaluate;

        public static bool IsTrue(object value)
        {
            return value is bool ? (bool)value : value != null;
        }

        public static bool AreEqual(object left, object right)
        {
            if (left == null || right == null) return left == right;
            decimal l, r;
            if (!(left is string) && !(right is string) && !(left is bool) && !(right is bool)
                && decimal.TryParse(Convert.ToString(left, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out l)
                && decimal.TryParse(Convert.ToString(right, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out r))
                return l == r;
            return string.Equals(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
    }

    internal static class Parser
    {
        private static readonly Regex ReferencePattern = new Regex(@"\G\$(!)?(\{)?([A-Za-z_][A-Za-z0-9_]*(?:\.[A-Za-z_][A-Za-z0-9_]*)*)(\})?");
        private static readonly Regex DirectivePattern = new Regex(@"\G#\{?(foreach|if|elseif|else|end|parse)\b\}?");
        private static readonly Regex TokenPattern = new Regex(@"\G\s*(\$!?\{?[A-Za-z_][A-Za-z0-9_.]*\}?|'[^']*'|""[^""]*""|-?\d+(?:\.\d+)?|==|!=|&&|\|\||!|\(|\)|[A-Za-z]+)");

        /// <summary>Nodes up to the end of the text or to an #elseif, #else or #end, whose name goes to end.</summary>
        public static List<Node> Block(string text, ref int position, out string end)
        {
            List<Node> nodes = new List<Node>();
            StringBuilder literal = new StringBuilder();
            end = null;
            while (position < text.Length)
            {
                char c = text[position];
                Match match;
                if (c == '#' && position + 1 < text.Length && text[position + 1] == '#')
                {
                    int lineEnd = text.IndexOf('\n', position);
                    position = lineEnd < 0 ? text.Length : lineEnd + 1;
                }
                else if (c == '#' && (match = DirectivePattern.Match(text, position)).Success)
                {
                    Flush(nodes, literal);
                    string name = match.Groups[1].Value;
                    position += match.Length;
                    if (name == "end" || name == "else" || name == "elseif") { end = name; return nodes; }
                    nodes.Add(Directive(name, text, ref position));
                }
                else if (c == '$' && (match = ReferencePattern.Match(text, position)).Success
                    && match.Groups[2].Success == match.Groups[4].Success)
                {
                    Flush(nodes, literal);
                    nodes.Add(new Reference { Source = match.Value, Silent = match.Groups[1].Success, Path = match.Groups[3].Value.Split('.') });
                    position += match.Length;
                }
                else
                {
                    literal.Append(c);
                    position++;
                }
            }
            Flush(nodes, literal);
            return nodes;
        }

        private static void Flush(List<Node> nodes, StringBuilder literal)
        {
            if (literal.Length > 0) nodes.Add(new TextNode { Text = literal.ToString() });
            literal.Clear();
        }

        private static Node Directive(string name, string text, ref int position)
        {
            string end;
            if (name == "parse")
                return new Parse { Name = Condition(Arguments(text, ref position)) };
            if (name == "foreach")
            {
                Match loop = Regex.Match(Arguments(text, ref position), @"^\s*\$\{?([A-Za-z_][A-Za-z0-9_]*)\}?\s+in\s+(.+)$", RegexOptions.Singleline);
                if (!loop.Success) throw new FormatException("#foreach needs ($item in $list)");
                Foreach node = new Foreach { Variable = loop.Groups[1].Value, List = Condition(loop.Groups[2].Value) };
                node.Body = Block(text, ref position, out end);
                if (end != "end") throw new FormatException("#foreach without #end");
                return node;
            }

            If conditional = new If();
            Expression condition = Condition(Arguments(text, ref position));
            while (true)
            {
                List<Node> body = Block(text, ref position, out end);
                conditional.Branches.Add(new KeyValuePair<Expression, List<Node>>(condition, body));
                if (end == "elseif") { condition = Condition(Arguments(text, ref position)); continue; }
                if (end == "else")
                {
                    conditional.Else = Block(text, ref position, out end);
                    if (end != "end") throw new FormatException("#else without #end");
                }
                else if (end != "end") throw new FormatException("#if without #end");
                return conditional;
            }
        }

        /// <summary>The text between a directive's parentheses, quotes and nesting kept.</summary>
        private static string Arguments(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]) && text[position] != '\n') position++;
            if (position >= text.Length || text[position] != '(') throw new FormatException("a directive needs (...) at " + position);
            int depth = 0, start = position + 1;
            char quote = '\0';
            for (; position < text.Length; position++)
            {
                char c = text[position];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) { position++; return text.Substring(start, position - start - 1); }
            }
            throw new FormatException("unclosed ( in a directive");
        }

        public static Expression Condition(string source)
        {
            List<string> tokens = new List<string>();
            int at = 0;
            Match token;
            while (at < source.Length && (token = TokenPattern.Match(source, at)).Success)
            {
                tokens.Add(token.Groups[1].Value);
                at += token.Length;
            }
            if (source.Substring(at).Trim().Length > 0) throw new FormatException("can't read the condition " + source);
            int index = 0;
            Expression expression = Or(tokens, ref index);
            if (index != tokens.Count) throw new FormatException("can't read the condition " + source);
            return expression;
        }

        private static Expression Or(List<string> tokens, ref int index)
        {
            Expression left = And(tokens, ref index);
            while (index < tokens.Count && tokens[index] == "||")
            {
                index++;
                Expression a = left, b = And(tokens, ref index);
                left = new Expression { Evaluate = s => Expression.IsTrue(a.Evaluate(s)) || Expression.IsTrue(b.Evaluate(s)) };
            }
            return left;
        }

        private static Expression And(List<string> tokens, ref int index)
        {
            Expression left = Unary(tokens, ref index);
            while (index < tokens.Count && tokens[index] == "&&")
            {
                index++;
                Expression a = left, b = Unary(tokens, ref index);
                left = new Expression { Evaluate = s => Expression.IsTrue(a.Evaluate(s)) && Expression.IsTrue(b.Evaluate(s)) };
            }
            return left;
        }

        private static Expression Unary(List<string> tokens, ref int index)
        {
            if (index < tokens.Count && tokens[index] == "!")
            {
                index++;
                Expression operand = Unary(tokens, ref index);
                return new Expression { Evaluate = s => !Expression.IsTrue(operand.Evaluate(s)) };
            }
            Expression left = Primary(tokens, ref index);
            if (index < tokens.Count && (tokens[index] == "==" || tokens[index] == "!="))
            {
                bool equal = tokens[index++] == "==";
                Expression right = Primary(tokens, ref index);
                return new Expression { Evaluate = s => Expression.AreEqual(left.Evaluate(s), right.Evaluate(s)) == equal };
            }
            return left;
        }

        private static Expression Primary(List<string> tokens, ref int index)
        {
            if (index >= tokens.Count) throw new FormatException("a condition ends too soon");
            string token = tokens[index++];
            if (token == "(")
            {
                Expression inner = Or(tokens, ref index);
                if (index >= tokens.Count || tokens[index++] != ")") throw new FormatException("unclosed ( in a condition");
                return inner;
            }
            if (token.StartsWith("$"))
            {
                Match match = ReferencePattern.Match(token);
                Reference reference = new Reference { Path = match.Groups[3].Value.Split('.') };
                return new Expression { Evaluate = s => { bool found; return reference.Value(s, out found); } };
            }
            object constant;
            if (token.StartsWith("'") || token.StartsWith("\"")) constant = token.Substring(1, token.Length - 2);
            else if (token == "true" || token == "false") constant = token == "true";
            else if (token == "null") constant = null;
            else if (char.IsDigit(token[0]) || token[0] == '-') constant = decimal.Parse(token, CultureInfo.InvariantCulture);
            else throw new FormatException("can't read " + token + " in a condition");
            return new Expression { Evaluate = s => constant };
        }
    }
}

namespace NVelocity.App
{
    public class VelocityEngine
    {
        private readonly ExtendedProperties properties = new ExtendedProperties();

        public void AddProperty(string key, object value)
        {
            properties[key] = value;
        }

        public void Init(ExtendedProperties extendedProperties)
        {
            foreach (DictionaryEntry entry in extendedProperties) properties[entry.Key] = entry.Value;
        }

        /// <summary>
        /// The template file under file.resource.loader.path, or, for a name that begins with '/',
        /// under the application's root.
        /// </summary>
        public Template GetTemplate(string name)
        {
            string file;
            if (name.StartsWith("/"))
                file = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(name) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name.TrimStart('/'));
            else
                file = Path.Combine(Convert.ToString(properties["file.resource.loader.path"]) ?? "", name);
            if (!File.Exists(file)) throw new FileNotFoundException("No template " + name, file);
            return new Template(this, File.ReadAllText(file));
        }
    }
}

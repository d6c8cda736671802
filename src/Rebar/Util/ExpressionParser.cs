/*
 * Turns expression text into an expression tree in two stages. Tokenize splits the text into
 * string tokens, then either the recursive-descent Parser (infix) or ParseRPN's stack builds the
 * nodes, with MakeBinary and Not shared by both. Parse wraps the tree in a conversion to the
 * requested T, condenses it and, if asked, stores it in a static cache. Any exception from
 * tokenizing, parsing or conversion becomes a warning and a null result, which the public entry
 * points pass on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rebar.Util.CTL.ExpressionTree;
using Rebar.Util.Reflection;

namespace Rebar.Util
{
    /// <summary>
    /// Parses expression text into the CTL expression tree. Infix syntax, lowest precedence first:
    /// x = e; c ? a : b; v ?? e (v a variable); ||; &amp;&amp;; == !=; &lt; &gt; &lt;= &gt;=; + -;
    /// * / %; unary ! - + ++x --x (Type)e; postfix x++ x-- e.Member e.Method(args). Operands:
    /// numbers, 'strings' or "strings", variables (names may hold dots: Player.Level), context
    /// values ($Game), functions (@Lake.Status("id")) and (e). Numbers, truth values and operator
    /// results are doubles; 0 is false. RPN text holds operands and binary operators (and !)
    /// separated by spaces.
    /// Bad text, an unknown function, member or method is logged with Log.W and gives null.
    /// </summary>
    public static class ExpressionParser
    {
        /// <summary>
        /// The key holds the result type, the RPN flag and the text, so the same text cached as
        /// infix and as RPN, or for several T, gets separate entries.
        /// </summary>
        static readonly Dictionary<(Type, bool, string), object> Cache = new Dictionary<(Type, bool, string), object>();

        /// <summary>
        /// Every operator here works on doubles, and the comparisons yield 1 or 0, so their results
        /// can feed &amp;&amp;, || and ! directly. MakeBinary builds &amp;&amp;, || and ?? as
        /// special nodes before it looks anything up here.
        /// </summary>
        static readonly Dictionary<string, Func<double, double, double>> BinaryOperators = new Dictionary<string, Func<double, double, double>>
        {
            { "+", (a, b) => a + b }, { "-", (a, b) => a - b }, { "*", (a, b) => a * b }, { "/", (a, b) => a / b }, { "%", (a, b) => a % b },
            { "<", (a, b) => a < b ? 1 : 0 }, { ">", (a, b) => a > b ? 1 : 0 }, { "<=", (a, b) => a <= b ? 1 : 0 }, { ">=", (a, b) => a >= b ? 1 : 0 },
            { "==", (a, b) => a == b ? 1 : 0 }, { "!=", (a, b) => a != b ? 1 : 0 },
        };

        /// <summary>
        /// Index 0 binds loosest. Binary(level) parses its operands at level + 1 and loops on its
        /// own level, so * / % bind tightest and every level is left-associative: 8 - 3 - 1 is (8 -
        /// 3) - 1 = 4.
        /// </summary>
        static readonly string[][] Precedence = { new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };

        /// <summary>
        /// Tokenize tries these in order, so each two-character symbol comes before its
        /// one-character prefix: '&lt;=' is matched as one token, not as '&lt;' then '='.
        /// </summary>
        static readonly string[] Symbols = { "++", "--", "&&", "||", "??", "==", "!=", "<=", ">=", "+", "-", "*", "/", "%", "<", ">", "!", "?", ":", "(", ")", ",", ".", "=" };

        /// <summary>
        /// These are the keywords accepted in a cast; any other name is looked up with
        /// GenericClassInstantiator.FindType.
        /// </summary>
        static readonly Dictionary<string, Type> TypeAliases = new Dictionary<string, Type>
        {
            { "double", typeof(double) }, { "float", typeof(float) }, { "int", typeof(int) }, { "long", typeof(long) },
            { "bool", typeof(bool) }, { "string", typeof(string) }, { "object", typeof(object) },
        };

        /// <summary>
        /// With cache, the same text (for the same T) gives the same parsed tree.
        /// </summary>
        public static IEvaluatorExpression<T> ParseInfixToExpression<T>(string text, bool cache = false)
        {
            return Parse<T>(text, cache, false);
        }

        /// <summary>
        /// constant tells whether the result depends on nothing that can change.
        /// </summary>
        public static EvaluatorFunc<T> ParseInfixToFunction<T>(string text, out bool constant, bool cache = false)
        {
            return ToFunction(Parse<T>(text, cache, false), out constant);
        }

        public static EvaluatorFunc<T> ParseRPNToFunction<T>(string text, out bool constant, bool cache)
        {
            return ToFunction(Parse<T>(text, cache, true), out constant);
        }

        static EvaluatorFunc<T> ToFunction<T>(IEvaluatorExpression<T> expression, out bool constant)
        {
            // A failed parse gives a null function with constant false.
            constant = expression != null && expression.IsConstant;
            // The delegate is bound to the tree's GetValue, so every call goes through that tree.
            return expression == null ? null : new EvaluatorFunc<T>(expression.GetValue);
        }

        static IEvaluatorExpression<T> Parse<T>(string text, bool cache, bool rpn)
        {
            // Null or empty text gives null without logging and without touching the cache.
            if (string.IsNullOrEmpty(text))
                return null;
            var key = (typeof(T), rpn, text);
            object cached;
            // A hit returns the same tree object stored earlier.
            if (cache && Cache.TryGetValue(key, out cached))
                return (IEvaluatorExpression<T>)cached;
            IEvaluatorExpression<T> result;
            try
            {
                var tree = rpn ? ParseRPN(text) : new Parser(Tokenize(text)).ParseAll();
                // Conversion to T and Condense run inside the try, so their failures are logged
                // just like syntax errors.
                result = ConversionExpression<T>.Convert(tree).Condense();
            }
            catch (Exception e)
            {
                // GetBaseException unwraps nested exceptions, so the log shows the innermost
                // message.
                Log.W("Could not parse expression \"" + text + "\": " + e.GetBaseException().Message);
                return null;
            }
            // Only successful parses are stored; a text that fails is parsed and logged again on
            // every call.
            if (cache)
                Cache[key] = result;
            return result;
        }

        static IEvaluatorExpression ParseRPN(string text)
        {
            // Operands are pushed, and each operator pops its operands, so the RPN text a b -
            // builds a - b.
            var stack = new Stack<IEvaluatorExpression>();
            foreach (var token in Tokenize(text))
            {
                if (token == "!")
                {
                    stack.Push(Not(stack.Pop()));
                }
                else if (BinaryOperators.ContainsKey(token) || token == "&&" || token == "||" || token == "??")
                {
                    // b is popped first because it was pushed last; Pop on an empty stack throws
                    // InvalidOperationException, which Parse logs.
                    var b = stack.Pop();
                    stack.Push(MakeBinary(token, stack.Pop(), b));
                }
                else
                {
                    // Any other token is parsed on its own as a one-token infix expression. An
                    // operand can therefore be a number, string, variable or context value, but
                    // not a function, which needs a following '('.
                    stack.Push(new Parser(new List<string> { token }).ParseAll());
                }
            }
            // Whitespace-only text leaves zero values and 1 2 leaves two; both are rejected.
            if (stack.Count != 1)
                throw new FormatException("RPN expression leaves " + stack.Count + " values");
            return stack.Pop();
        }

        /// <summary>
        /// Tokens are strings: a number, a name (letters, digits, '_' and '.'), '@' or '$' and a
        /// name, a quote followed by a string's text, or a symbol.
        /// </summary>
        static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // The token is the opening quote plus the text, without the closing quote, and
                // Primary recognises strings by that first character. There is no escaping: the
                // string ends at the next matching quote.
                if (c == '"' || c == '\'')
                {
                    int end = text.IndexOf(c, i + 1);
                    if (end < 0)
                        throw new FormatException("Unterminated string");
                    tokens.Add(text.Substring(i, end - i));
                    i = end + 1;
                    continue;
                }
                // Names, numbers, @functions and $values share one scan, and a '.' followed by a
                // digit starts a number such as .5. Dots inside are kept, so 1.5, Player.Level and
                // @Lake.Status are single tokens, and so is 1.2.3, which double.Parse later
                // rejects.
                if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '$' || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        i++;
                }
                else
                {
                    // The symbol is compared against the text at i without copying; near the end
                    // of the text, a longer symbol simply fails to match.
                    var symbol = Symbols.FirstOrDefault(s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0);
                    if (symbol == null)
                        throw new FormatException("Unexpected character '" + c + "'");
                    i += symbol.Length;
                }
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }

        /// <summary>
        /// Wraps any node in a conversion to double, the type every operator works on.
        /// </summary>
        static IEvaluatorExpression<double> Number(IEvaluatorExpression expression)
        {
            return ConversionExpression<double>.Convert(expression);
        }

        static IEvaluatorExpression Not(IEvaluatorExpression expression)
        {
            // A non-zero operand, as NumberUtil decides, gives 0, and anything else gives 1: !3 is
            // 0 and !0 is 1.
            return new UnaryExpression<double, double>(a => NumberUtil.IsNonZero(a) ? 0 : 1, Number(expression));
        }

        static IEvaluatorExpression MakeBinary(string op, IEvaluatorExpression a, IEvaluatorExpression b)
        {
            switch (op)
            {
                case "&&":
                    return new ShortCircuitAndExpression(Number(a), Number(b));
                case "||":
                    return new ShortCircuitOrExpression(Number(a), Number(b));
                case "??":
                    // Only a bare variable may stand to the left, as in Score ?? 0; (a + b) ?? 0
                    // is rejected.
                    if (!(a is VariableExpression))
                        throw new FormatException("?? needs a variable on its left");
                    return new NullCoalescingExpression((VariableExpression)a, Number(b));
            }
            // Every other operator is looked up in BinaryOperators, with both sides converted to
            // double; the callers only pass keys of that table or the three cases above.
            return new BinaryExpression<double, double, double>(BinaryOperators[op], Number(a), Number(b));
        }

        class Parser
        {
            readonly List<string> Tokens;
            /// <summary>
            /// Index of the next unread token; each parse method advances it past what it consumed.
            /// </summary>
            int Pos;

            public Parser(List<string> tokens)
            {
                Tokens = tokens;
            }

            string Peek(int ahead = 0)
            {
                // Reading past the end gives null, which every check treats as the end of input.
                return Pos + ahead < Tokens.Count ? Tokens[Pos + ahead] : null;
            }

            bool Accept(string symbol)
            {
                if (Peek() != symbol)
                    return false;
                Pos++;
                return true;
            }

            void Expect(string symbol)
            {
                if (!Accept(symbol))
                    throw new FormatException("'" + symbol + "' expected at " + (Peek() ?? "end"));
            }

            static bool IsName(string token)
            {
                // A name starts with a letter or '_', so numbers, quoted strings, $ tokens and @
                // tokens are not names.
                return token != null && (char.IsLetter(token[0]) || token[0] == '_');
            }

            public IEvaluatorExpression ParseAll()
            {
                var expression = Assignment();
                // Leftover tokens, as in 1 2, are an error and are not ignored.
                if (Peek() != null)
                    throw new FormatException("Unexpected '" + Peek() + "'");
                return expression;
            }

            IEvaluatorExpression Assignment()
            {
                var left = Conditional();
                if (!Accept("="))
                    return left;
                // The recursion into Assignment makes a = b = 1 assign from right to left.
                var right = Assignment();
                var target = left as IEvaluatorAssignee;
                // The left side must implement IEvaluatorAssignee and accept the right side, so
                // the constant in 1 = 2 is rejected here.
                if (target == null || !target.IsAssignableFrom(right))
                    throw new FormatException("Cannot assign to the left of '='");
                return GenericClassInstantiator.CreateGenericInstance(typeof(AssignmentExpression<,>), new[] { left.GetReturnType(), right.GetReturnType() }, target, right);
            }

            IEvaluatorExpression Conditional()
            {
                var condition = Coalesce();
                if (!Accept("?"))
                    return condition;
                // Branches are parsed with Assignment, so they may hold assignments or nested
                // conditionals; the condition is parsed by Coalesce, which stops before '?'.
                var a = Assignment();
                Expect(":");
                var b = Assignment();
                // Branches of one type keep that type, so two strings give a string; when the
                // types differ, both branches are converted to double.
                var type = a.GetReturnType() == b.GetReturnType() ? a.GetReturnType() : typeof(double);
                if (type == typeof(double))
                {
                    a = Number(a);
                    b = Number(b);
                }
                return GenericClassInstantiator.CreateGenericInstance(typeof(ShortCircuitConditionalExpression<>), new[] { type }, Number(condition), a, b);
            }

            IEvaluatorExpression Coalesce()
            {
                var left = Binary(0);
                // Right-associative: a ?? b ?? 0 is a ?? (b ?? 0), and MakeBinary then requires a
                // to be a variable.
                return Accept("??") ? MakeBinary("??", left, Coalesce()) : left;
            }

            IEvaluatorExpression Binary(int level)
            {
                // Unary operators are parsed past the last level, so they bind tighter than any
                // binary operator: -2 * 3 is (-2) * 3.
                if (level == Precedence.Length)
                    return Unary();
                var left = Binary(level + 1);
                while (Peek() != null && Precedence[level].Contains(Peek()))
                {
                    var op = Tokens[Pos++];
                    left = MakeBinary(op, left, Binary(level + 1));
                }
                return left;
            }

            IEvaluatorExpression Unary()
            {
                if (Accept("!"))
                    return Not(Unary());
                if (Accept("-"))
                    return SignExpression.WithSign(Number(Unary()), -1);
                if (Accept("+"))
                    return Number(Unary());
                if (Peek() == "++" || Peek() == "--")
                    return Increment(Tokens[Pos++], Unary(), false);
                // (Name) followed by an operand is a cast when Name is a type.
                var next = Peek(3);
                // The fourth token must be able to start an operand (a letter, a digit, _, @, $, a
                // quote, '(' or '!'), so (a) - b stays a parenthesised expression and is not a
                // cast.
                if (Peek() == "(" && IsName(Peek(1)) && Peek(2) == ")" && next != null && (char.IsLetterOrDigit(next[0]) || "_@$\"'(!".IndexOf(next[0]) >= 0))
                {
                    Type type;
                    // When the name is neither an alias nor a found type, nothing is consumed and
                    // the tokens are parsed as a parenthesised operand.
                    if (!TypeAliases.TryGetValue(Peek(1), out type))
                        type = GenericClassInstantiator.FindType(Peek(1));
                    if (type != null)
                    {
                        // Skips '(', the type name and ')'. The cast covers the whole following
                        // unary expression, so (int)x.Y casts x.Y.
                        Pos += 3;
                        return Cast(Unary(), type);
                    }
                }
                return Postfix(Primary());
            }

            static IEvaluatorExpression Cast(IEvaluatorExpression expression, Type type)
            {
                var from = expression.GetReturnType();
                if (type == from)
                    return expression;
                // A reference downcast (e.g. a context value to its class) must cast, not convert.
                bool direct = type.IsAssignableFrom(from) || (!type.IsValueType && from.IsAssignableFrom(type));
                return GenericClassInstantiator.CreateGenericInstance(typeof(ConversionExpression<>), new[] { type }, expression, direct);
            }

            static IEvaluatorExpression Increment(string op, IEvaluatorExpression expression, bool postfix)
            {
                // The check runs on the node converted to double, not on the raw operand.
                var target = Number(expression);
                if (!(target is IEvaluatorAssignee) || !((IEvaluatorAssignee)target).IsAssignableFrom(target))
                    throw new FormatException(op + " needs a variable");
                return new IncrementExpression(target, op == "++" ? 1 : -1, postfix);
            }

            IEvaluatorExpression Postfix(IEvaluatorExpression expression)
            {
                while (true)
                {
                    if (Peek() == "++" || Peek() == "--")
                    {
                        // Increments and member access chain in any order, as in (a).B++.
                        expression = Increment(Tokens[Pos++], expression, true);
                    }
                    else if (Accept("."))
                    {
                        if (!IsName(Peek()))
                            throw new FormatException("Member name expected after '.'");
                        // Dotted names stay whole variables, so '.' only follows a non-name such
                        // as ')' or a string. The next token may still hold dots: in (a).B.C the
                        // token B.C is split into two member lookups.
                        var names = Tokens[Pos++].Split('.');
                        for (int i = 0; i < names.Length; i++)
                        {
                            // Only the last segment can be a call: in (a).B.C(1), B is read as a
                            // member and C is called.
                            expression = i == names.Length - 1 && Accept("(") ? Method(expression, names[i]) : Member(expression, names[i]);
                        }
                    }
                    else
                    {
                        return expression;
                    }
                }
            }

            IEvaluatorExpression Method(IEvaluatorExpression target, string name)
            {
                // The placeholder is resolved against the target; a null result means no method
                // matched.
                var method = MethodCallExpression.Placeholder(name, null, Arguments()).Resolve(target, true);
                if (method == null)
                    throw new FormatException("Unknown method " + name + " on " + target.GetReturnType());
                return method;
            }

            static IEvaluatorExpression Member(IEvaluatorExpression target, string name)
            {
                var type = target.GetReturnType();
                // Properties are tried before fields, and only public instance members are found,
                // so static members count as unknown.
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                    return GenericClassInstantiator.CreateGenericInstance(typeof(PropertyReferenceExpression<>), new[] { property.PropertyType }, target, property);
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return GenericClassInstantiator.CreateGenericInstance(typeof(FieldReferenceExpression<>), new[] { field.FieldType }, target, field);
                throw new FormatException("Unknown member " + name + " on " + type);
            }

            /// <summary>
            /// Reads the arguments after '(' up to and including ')'.
            /// </summary>
            IEvaluatorExpression[] Arguments()
            {
                var args = new List<IEvaluatorExpression>();
                // An immediate ')' gives an empty argument list.
                if (!Accept(")"))
                {
                    // Each argument is a full expression, assignments included, and commas
                    // separate them.
                    do
                        args.Add(Assignment());
                    while (Accept(","));
                    Expect(")");
                }
                return args.ToArray();
            }

            IEvaluatorExpression Primary()
            {
                var token = Peek();
                if (token == null)
                    throw new FormatException("Operand expected at end");
                Pos++;
                char c = token[0];
                if (token == "(")
                {
                    var expression = Assignment();
                    Expect(")");
                    return expression;
                }
                if (char.IsDigit(c) || (c == '.' && token.Length > 1))
                    return new ConstantExpression<double>(double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
                if (c == '"' || c == '\'')
                    return new ConstantExpression<string>(token.Substring(1));
                if (c == '$')
                    return new ContextValueExpression(token.Substring(1));
                if (c == '@')
                {
                    // The lookup uses the whole token, including its '@'.
                    var function = EvaluatorFunctions.GetFunction(token);
                    if (function == null)
                        throw new FormatException("Unknown function " + token);
                    // The '(' is required, so a function is always called, even with no arguments.
                    Expect("(");
                    return FunctionExpression.CreateFunctionExpression(function, null, true, false, Arguments());
                }
                if (IsName(token))
                {
                    // A plain name followed by '(' is rejected; calls without '@' exist only as
                    // methods after '.'.
                    if (Peek() == "(")
                        throw new FormatException("Unknown function " + token);
                    // Dotted names such as Player.Level stay one variable and are not member
                    // access.
                    return new VariableExpression(token);
                }
                // This is reached for tokens that cannot start an operand, such as ')' or '*'.
                throw new FormatException("Unexpected '" + token + "'");
            }
        }
    }
}

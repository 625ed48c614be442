// Stands in for the semantic engine's parsers: C# files parsed with Roslyn into nested declarations.
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public interface IParser
    {
        Language Language { get; }

        /// <summary>
        /// Returns the file's root declaration; error is set when the text doesn't parse.
        /// </summary>
        Declaration Parse(string text, out string error);
    }

    public static class Parsers
    {
        public static IParser Get(Language language)
        {
            return language == Language.CSharp ? new CSharpParser() : null;
        }
    }

    public class CSharpParser : IParser
    {
        public Language Language { get { return Language.CSharp; } }

        public Declaration Parse(string text, out string error)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(text);
            Diagnostic firstError = tree.GetDiagnostics().FirstOrDefault(
                d => d.Severity == DiagnosticSeverity.Error);
            error = firstError?.ToString();

            List<string> lines = SplitLines(text);
            CompilationUnitSyntax unit = (CompilationUnitSyntax)tree.GetRoot();

            Declaration root = new Declaration { Type = "file", Name = string.Empty };
            root.LocationSpan.StartLine = 1;
            root.LocationSpan.EndLine = lines.Count;
            Fill(root, unit.Members, lines, tree.GetText(), 0, lines.Count - 1);
            return root;
        }

        static void Fill(
            Declaration declaration,
            IEnumerable<MemberDeclarationSyntax> members,
            List<string> lines,
            SourceText text,
            int firstLine,
            int lastLine)
        {
            int next = firstLine;
            List<(MemberDeclarationSyntax, int, int)> blocks = new List<(MemberDeclarationSyntax, int, int)>();

            foreach (MemberDeclarationSyntax member in members)
            {
                int start = text.Lines.GetLineFromPosition(member.FullSpan.Start).LineNumber;
                int end = text.Lines.GetLineFromPosition(
                    System.Math.Max(member.Span.End - 1, member.Span.Start)).LineNumber;

                // Two members sharing a line can't own lines of their own: the parent keeps them.
                if (start < next || end > lastLine)
                {
                    blocks.Clear();
                    break;
                }

                blocks.Add((member, start, end));
                next = end + 1;
            }

            int current = firstLine;
            foreach ((MemberDeclarationSyntax member, int start, int end) in blocks)
            {
                if (declaration.Children.Count == 0)
                    declaration.HeaderLines.AddRange(lines.GetRange(current, start - current));

                Declaration child = new Declaration
                {
                    Type = GetType(member),
                    Name = GetName(member),
                    Parent = declaration
                };
                child.LocationSpan.StartLine = text.Lines.GetLineFromPosition(member.SpanStart).LineNumber + 1;
                child.LocationSpan.EndLine = end + 1;

                IEnumerable<MemberDeclarationSyntax> childMembers = GetMembers(member);
                if (childMembers != null)
                    Fill(child, childMembers, lines, text, start, end);
                else
                    child.HeaderLines.AddRange(lines.GetRange(start, end - start + 1));

                declaration.Children.Add(child);
                current = end + 1;
            }

            List<string> rest = lines.GetRange(current, lastLine - current + 1);
            if (declaration.Children.Count == 0)
                declaration.HeaderLines.AddRange(rest);
            else
                declaration.FooterLines.AddRange(rest);
        }

        static IEnumerable<MemberDeclarationSyntax> GetMembers(MemberDeclarationSyntax member)
        {
            if (member is BaseNamespaceDeclarationSyntax ns)
                return ns.Members;
            if (member is TypeDeclarationSyntax type)
                return type.Members;
            return null;
        }

        static string GetType(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax _: return "namespace";
                case ClassDeclarationSyntax _: return "class";
                case StructDeclarationSyntax _: return "struct";
                case InterfaceDeclarationSyntax _: return "interface";
                case RecordDeclarationSyntax _: return "record";
                case EnumDeclarationSyntax _: return "enum";
                case DelegateDeclarationSyntax _: return "delegate";
                case MethodDeclarationSyntax _: return "method";
                case ConstructorDeclarationSyntax _: return "constructor";
                case DestructorDeclarationSyntax _: return "destructor";
                case PropertyDeclarationSyntax _: return "property";
                case IndexerDeclarationSyntax _: return "indexer";
                case EventDeclarationSyntax _:
                case EventFieldDeclarationSyntax _: return "event";
                case FieldDeclarationSyntax _: return "field";
                case OperatorDeclarationSyntax _:
                case ConversionOperatorDeclarationSyntax _: return "operator";
                default: return "statement";
            }
        }

        static string GetName(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax ns:
                    return ns.Name.ToString();
                case BaseTypeDeclarationSyntax type:
                    return type.Identifier.Text + GetArity((type as TypeDeclarationSyntax)?.TypeParameterList);
                case DelegateDeclarationSyntax del:
                    return del.Identifier.Text + GetArity(del.TypeParameterList);
                case MethodDeclarationSyntax method:
                    return method.Identifier.Text + GetArity(method.TypeParameterList) +
                        GetParameters(method.ParameterList);
                case ConstructorDeclarationSyntax ctor:
                    return ctor.Identifier.Text + GetParameters(ctor.ParameterList);
                case DestructorDeclarationSyntax dtor:
                    return "~" + dtor.Identifier.Text;
                case PropertyDeclarationSyntax property:
                    return property.Identifier.Text;
                case IndexerDeclarationSyntax indexer:
                    return "this[" + string.Join(", ", indexer.ParameterList.Parameters.Select(p => p.Type?.ToString())) + "]";
                case EventDeclarationSyntax ev:
                    return ev.Identifier.Text;
                case BaseFieldDeclarationSyntax field:
                    return string.Join(", ", field.Declaration.Variables.Select(v => v.Identifier.Text));
                case OperatorDeclarationSyntax op:
                    return "operator " + op.OperatorToken.Text + GetParameters(op.ParameterList);
                case ConversionOperatorDeclarationSyntax conversion:
                    return "operator " + conversion.Type + GetParameters(conversion.ParameterList);
                default:
                    return member.ToString().Split('\n')[0].Trim();
            }
        }

        static string GetArity(TypeParameterListSyntax typeParameters)
        {
            if (typeParameters == null)
                return string.Empty;
            return "<" + new string(',', typeParameters.Parameters.Count - 1) + ">";
        }

        static string GetParameters(ParameterListSyntax parameters)
        {
            return "(" + string.Join(", ", parameters.Parameters.Select(p => p.Type?.ToString())) + ")";
        }

        internal static List<string> SplitLines(string text)
        {
            List<string> result = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\n')
                    continue;
                result.Add(text.Substring(start, i - start + 1));
                start = i + 1;
            }
            if (start < text.Length || result.Count == 0)
                result.Add(text.Substring(start));
            return result;
        }
    }
}

/*
 * Maps each value of the options Language enum to a TextMate language identifier string, or to
 * null when the value has no case here. TextMateSupportedLanguages calls Get for every enum value
 * and keeps those with a non-null result, so this switch alone decides which languages count as
 * supported. Several enum values can share one identifier, and an identifier is not always the
 * enum name.
 */
using XDiffGui.Options;

namespace DiffAvalonia.SyntaxHighlight
{
    internal static class TextMateLanguageId
    {
        /// <summary>
        /// Get is a stateless lookup with no side effects. Adding a case with a non-null return
        /// also adds that language to the list from TextMateSupportedLanguages.Get, and removing
        /// one drops it.
        /// </summary>
        internal static string Get(Language language)
        {
            switch (language)
            {
                case Language.bat:
                    return "bat";
                case Language.c:
                    return "c";
                case Language.clojure:
                    return "clojure";
                case Language.coffeescript:
                    return "coffeescript";
                case Language.cpp:
                    return "cpp";
                // The identifier here is hyphenated ("cuda-cpp") although the enum name is not, so
                // identifiers cannot be built from enum names.
                case Language.cudacpp:
                    return "cuda-cpp";
                case Language.css:
                    return "css";
                case Language.csharp:
                    return "csharp";
                case Language.dart:
                    return "dart";
                case Language.diff:
                    return "diff";
                case Language.dockerfile:
                    return "dockerfile";
                case Language.fsharp:
                    return "fsharp";
                case Language.ignore:
                    return "ignore";
                case Language.go:
                    return "go";
                case Language.groovy:
                    return "groovy";
                case Language.handlebars:
                    return "handlebars";
                case Language.hlsl:
                    return "hlsl";
                // xhtml, html and aspnet fall through to the single "html" identifier, so all
                // three get the same highlighting.
                case Language.xhtml:
                case Language.html:
                case Language.aspnet:
                    return "html";
                case Language.ini:
                    return "ini";
                case Language.java:
                    return "java";
                case Language.javascript:
                    return "javascript";
                case Language.javascriptreact:
                    return "javascriptreact";
                case Language.json:
                    return "json";
                case Language.jsonc:
                    return "jsonc";
                case Language.julia:
                    return "julia";
                case Language.less:
                    return "less";
                // extras returns "log", which does not match its enum name.
                case Language.extras:
                    return "log";
                case Language.lua:
                    return "lua";
                case Language.makefile:
                    return "makefile";
                case Language.markdown:
                    return "markdown";
                // Both Objective-C values use hyphenated identifiers, unlike their enum names.
                case Language.objectivec:
                    return "objective-c";
                case Language.objectivecpp:
                    return "objective-cpp";
                case Language.perl:
                    return "perl";
                case Language.php:
                    return "php";
                case Language.powershell:
                    return "powershell";
                case Language.jade:
                    return "jade";
                // jupyter and python both resolve to "python".
                case Language.jupyter:
                case Language.python:
                    return "python";
                // rstats maps to the one-letter identifier "r".
                case Language.rstats:
                    return "r";
                case Language.razor:
                    return "razor";
                case Language.ruby:
                    return "ruby";
                case Language.rust:
                    return "rust";
                case Language.scss:
                    return "scss";
                case Language.shaderlab:
                    return "shaderlab";
                // shell maps to "shellscript", not "shell".
                case Language.shell:
                    return "shellscript";
                case Language.sql:
                    return "sql";
                case Language.swift:
                    return "swift";
                case Language.typescript:
                    return "typescript";
                case Language.typescriptreact:
                    return "typescriptreact";
                case Language.vb:
                    return "vb";
                case Language.cscript:
                case Language.vbscript:
                    return "xml";
                case Language.xsl:
                    return "xsl";
                case Language.yaml:
                    return "yaml";
                // Any value without a case, including Language.unknown, returns null, so callers
                // must check for null before using the result.
                default:
                    return null;
            }
        }
    }
}

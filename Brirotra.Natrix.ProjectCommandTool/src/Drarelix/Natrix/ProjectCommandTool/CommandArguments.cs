/*
 * Declares command-line options, parses the process arguments against them and answers lookups by
 * short or long option name. Options and help lines are registered through the two Add overloads,
 * which, together with the IEnumerable implementation, let a collection initializer build the
 * whole table. Parse walks Environment.GetCommandLineArgs once and stores each recognized option's
 * value under its long name. Every other token is treated as an input file that must exist, and
 * problems are collected as messages rather than thrown. The indexer, ContainsKey and TryGetValue
 * map either name to its option before reading the stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Drarelix.Natrix.ProjectCommandTool
{
    public enum ArgumentType
    {
        None,
        Path,
        List,
        TrueFalse,
        String,
        Int32
    }

    public class CommandArguments : IReadOnlyDictionary<string, object>
    {
        /// <summary>
        /// Long is the key a parsed value is stored under, and Default is what the indexer returns
        /// when the option was not given.
        /// </summary>
        private class CommandArgument
        {
            public required string Short;
            public required string Long;
            public required ArgumentType Type;
            public required string Description;
            public required object? Default;
        }

        /// <summary>
        /// Kept in registration order, which PrintHelp follows; lookups expect each name to match
        /// at most one entry.
        /// </summary>
        private readonly List<CommandArgument> parameters;

        /// <summary>Things we could find on command line.</summary>
        private readonly Dictionary<string, object> arguments;

        /// <summary>All free list.</summary>
        private readonly List<string> inputFiles;

        /// <summary>
        /// Any entry makes Parse return false, and nothing clears the list, so a second Parse call
        /// keeps the earlier messages.
        /// </summary>
        private readonly List<string> errors;
        private readonly StringBuilder helpText;

        public IReadOnlyList<string> FileList => inputFiles;

        public IEnumerable<string> Keys => arguments.Keys;

        public IEnumerable<object> Values => arguments.Values;

        public int Count => arguments.Count;

        public object? this[string key]
        {
            get
            {
                // Single throws InvalidOperationException when the key names no option or more
                // than one.
                var arg = parameters.Single(x => key == x.Short || key == x.Long);
                return arguments.TryGetValue(arg.Long, out var value) ? value : arg.Default;
            }
        }

        public CommandArguments()
        {
            parameters = [];
            arguments = [];
            inputFiles = [];
            errors = [];
            helpText = new();
        }

        public bool Parse(bool printErrors = true)
        {
            var args = Environment.GetCommandLineArgs();
            // Index 0 of GetCommandLineArgs is the program itself, so parsing starts at 1.
            for (var i = 1; i < args.Length; ++i)
            {
                var arg = args[i];
                var param = parameters.FirstOrDefault(x => x.Short == arg || x.Long == arg);
                // Any token that is not a registered name, including an unknown option such as -x,
                // is taken as a file path and kept only if the file exists.
                if (param == null)
                {
                    try
                    {
                        var file = Path.GetFullPath(arg);
                        if (!File.Exists(file))
                        {
                            Error("File not found " + file + ".");
                        }
                        else
                        {
                            inputFiles.Add(file);
                        }
                    }
                    catch (Exception e)
                    {
                        Error(e.Message);
                    }

                    continue;
                }

                if (param.Type == ArgumentType.None)
                {
                    arguments[param.Long] = true;
                    continue;
                }

                if (i == args.Length - 1)
                {
                    // No value after option, ignore the option.
                    Error($"Command line option '{arg}' requires a value.");
                    continue;
                }

                // The value is consumed before it is checked, so a following option is skipped
                // rather than parsed: for -d -h, the -h is reported here and never sets --help.
                // Negative numbers are likewise rejected as values.
                var val = args[++i];
                if (val.StartsWith("-"))
                {
                    Error($"Command line option '{arg}' requires an value, but '{val}' looks like an another option.");
                    continue;
                }

                switch (param.Type)
                {
                    case ArgumentType.None:
                        throw new InvalidDataException();

                    case ArgumentType.Path:
                        try
                        {
                            // Only made absolute; unlike input files, this path need not exist.
                            arguments[param.Long] = Path.GetFullPath(val);
                        }
                        catch (Exception e)
                        {
                            Error(e.Message);
                        }

                        break;

                    case ArgumentType.List:
                        {
                            // Repeating the option appends to the list already stored.
                            if (!arguments.TryGetValue(param.Long, out var l))
                            {
                                l = new List<string>();
                                arguments.Add(param.Long, l);
                            }

                            // i already points at the first value; the loop takes it and each
                            // later token up to one starting with - or the end. The --i then
                            // leaves i on the last value, so the outer ++i reaches the next
                            // option. For -x a b -y, a and b are added and -y is parsed next.
                            do
                            {
                                ((List<string>)l).Add(args[i++]);
                            }
                            while (i < args.Length && !args[i].StartsWith("-"));
                            --i;
                        }
                        break;

                    case ArgumentType.String:
                        arguments[param.Long] = val;
                        break;

                    case ArgumentType.TrueFalse:
                        // Matching ignores case, so TRUE and Yes are accepted; any other value is
                        // an error and leaves the option unset.
                        switch (val.ToLower())
                        {
                            case "true":
                            case "yes":
                            case "1":
                                arguments[param.Long] = true;
                                break;

                            case "false":
                            case "no":
                            case "0":
                                arguments[param.Long] = false;
                                break;

                            default:
                                Error($"Invalid boolean value '{val}' for option '{arg}'.");
                                break;
                        }

                        break;

                    case ArgumentType.Int32:
                        if (!int.TryParse(val, out var i32))
                        {
                            Error($"Invalid integer value '{val}' for option '{arg}'.");
                        }
                        else
                        {
                            arguments[param.Long] = i32;
                        }

                        break;

                    default:
                        throw new InvalidDataException();
                }
            }

            // Errors are written only when printErrors is set, but the return value reports them
            // either way.
            if (errors.Any() && printErrors)
            {
                foreach (string error in errors)
                {
                    Console.Error.WriteLine("error: " + error);
                }
            }

            // true means success.
            return !errors.Any();
        }

        public void Error(string error)
        {
            errors.Add(error);
        }

        public void Add(string shortCmd, string longCmd, ArgumentType type, string description, object? defaultValue = null)
        {
            parameters.Add(new()
            {
                Short = shortCmd,
                Long = longCmd,
                Type = type,
                Description = description,
                Default = defaultValue
            });
        }

        public void Add(string text)
        {
            helpText.AppendLine(text);
        }

        public bool ContainsKey(string key)
        {
            // Unlike TryGetValue, an unknown key throws here; Parse stores values only under long
            // names, so in practice the long-name check decides.
            var p = parameters.SingleOrDefault(x => key == x.Short || key == x.Long) ?? throw new ArgumentException("Invalid key");

            if (!string.IsNullOrWhiteSpace(p.Short) && arguments.ContainsKey(p.Short))
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(p.Long) && arguments.ContainsKey(p.Long))
            {
                return true;
            }

            return false;
        }

        public void PrintHelp()
        {
            var args = Environment.GetCommandLineArgs();
            Console.WriteLine(helpText);
            Console.WriteLine("Usage: " + Path.GetFileNameWithoutExtension(args[0]) + " [options] file...");
            Console.WriteLine("Options:");
            foreach (var param in parameters)
            {
                var left = param.Short;
                if (!string.IsNullOrEmpty(param.Long))
                {
                    left += (string.IsNullOrEmpty(left) ? "" : ", ") + param.Long;
                }

                switch (param.Type)
                {
                    case ArgumentType.Path:
                        left += " <path>";
                        break;
                    case ArgumentType.List:
                        left += " <list>";
                        break;
                    case ArgumentType.TrueFalse:
                        left += " [true/yes/1/false/no/0]";
                        break;
                    case ArgumentType.String:
                        left += " <arg>";
                        break;
                    case ArgumentType.Int32:
                        left += " <arg>";
                        break;
                }

                var lines = param.Description.Split('\n');
                // The option column is padded to 35 characters after two leading spaces plus one
                // separating space, so continuation lines are indented 2 + 35 + 1 = 38 spaces to
                // line up. A longer column is not cut and shifts its first line right.
                Console.WriteLine($"  {left,-35} {lines[0]}");
                for (var i = 1; i < lines.Length; i++)
                {
                    Console.WriteLine(new string(' ', 38) + lines[i]);
                }
            }
        }

        public bool TryGetValue(string key, out object value)
        {
            // An unknown key returns false here instead of throwing. An option that was not given
            // also returns false with null, without falling back to Default as the indexer does.
            var p = parameters.SingleOrDefault(x => key == x.Short || key == x.Long);
            if (p == null)
            {
                value = null;
                return false;
            }

            return arguments.TryGetValue(p.Long, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // Enumeration, Keys and Count cover only options actually given, keyed by long name;
            // input files are not included.
            return arguments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

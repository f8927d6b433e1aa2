/*
 * Declares command-line options, parses the process's own arguments against them, and exposes the
 * parsed values as a read-only dictionary. Callers register options and help lines through the two
 * Add overloads before calling Parse. Parse walks Environment.GetCommandLineArgs, stores each
 * option's value under its long name, and collects every other token as an existing file path.
 * Problems are gathered rather than thrown, optionally printed to standard error, and make Parse
 * return false. Lookups accept the short or the long name; the indexer falls back to the
 * registered default, while enumeration, Count and TryGetValue see only parsed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Drarelix.Natrix.CommandLine
{
    public class CommandArguments : IReadOnlyDictionary<string, object>
    {
        /// <summary>
        /// Absolute paths of the non-option tokens that named existing files, in command-line
        /// order.
        /// </summary>
        public IReadOnlyList<string> FileList => inputFiles;

        /// <summary>
        /// Registered option definitions in registration order, which is also the order PrintHelp
        /// lists them in.
        /// </summary>
        private List<CommandArgument> parameters;

        /// <summary>
        /// Parsed values keyed only by each option's long name, so Keys, Values, Count and
        /// enumeration exclude options that were not given.
        /// </summary>
        private Dictionary<String, object> arguments;

        private List<string> inputFiles;

        /// <summary>
        /// Messages from Error, whether from Parse or from callers; any entry makes Parse return
        /// false.
        /// </summary>
        private List<string> errors;

        private StringBuilder helpText;

        public IEnumerable<string> Keys => arguments.Keys;

        public IEnumerable<object> Values => arguments.Values;

        public int Count => arguments.Count;

        public object this[string key] 
        { 
            get
            {

                // Single throws when the key names no registered option, or matches more than one.
                var param = parameters.Single(x => key == x.Short || key == x.Long);

                if(arguments.TryGetValue(param.Long, out var value))
                   return value;

                // An option that was registered but not given yields its default, which is null
                // when none was passed to Add.
                return param.Default;
            }
        }

        public CommandArguments()
        {
            parameters = new List<CommandArgument>();
            arguments = new Dictionary<String, object>();
            inputFiles = new List<string>();
            errors = new List<string>();
            helpText = new StringBuilder();
        }

        public bool Parse(bool printErrors=true)
        {
            // Reads the real process arguments, so Parse needs no input and sees the same tokens
            // on every call.
            var args = System.Environment.GetCommandLineArgs();

            // first one is the executable itself and we don't need it
            for (int a = 1; a < args.Length; a++)
            {
                String arg = args[a];

                // Any token not equal to a registered short or long name, including an unknown
                // "-x", is treated as a file path.
                CommandArgument? param = parameters.FirstOrDefault(x => x.Short == arg || x.Long == arg);

                if (param == null) {
                    try
                    {
                        // GetFullPath resolves relative names against the current directory and
                        // throws on malformed paths; the catch below records that as an error.
                        string path = Path.GetFullPath(arg);
                        if (!File.Exists(path))
                        {
                            Error("File not found " + path + ".");
                            continue;

                        }
                        inputFiles.Add(path);
                    }
                    catch (Exception ex)
                    {
                        Error(ex.Message);
                    }
                }
                else
                {
                    string value = null;

                    if (param.Type != ArgumentType.None)
                    {
                        // An option needing a value cannot be the last token; the error is
                        // recorded and parsing continues.
                        if (a == args.Length - 1)
                        {
                            Error($"Command line option '{arg}' requires a value.");
                            continue;
                        }

                        // Advances the loop index so the value token is consumed and not examined
                        // again as an option or file.
                        value = args[++a];

                        if (value.StartsWith("-")) {
                            Error($"Command line option '{arg}' requires an value, but '{value}' looks like an another option.");
                            continue;
                        }
                    }

                    switch (param.Type)
                    {
                        case ArgumentType.None:
                            // Flags take no value; their presence alone stores true.
                            arguments[param.Long] = true;
                            break;

                        case ArgumentType.File:
                            try
                            {
                                // Unlike input files, the path is not checked for existence.
                                arguments[param.Long] = Path.GetFullPath(value);
                            }
                            catch (Exception ex)
                            {
                                Error(ex.Message);
                            }
                            break;

                        case ArgumentType.List:
                            // A list option given several times appends to one shared list instead
                            // of replacing it.
                            if (!arguments.TryGetValue(param.Long, out var values))
                            {
                                values = new List<string>();
                                arguments.Add(param.Long, values);
                            }

                            // The index already points at the first value, so that value is added
                            // here too; collection stops at the next token starting with "-" or at
                            // the end.
                            while (a < args.Length && !args[a].StartsWith("-"))
                            {
                                ((List<string>)values).Add(args[a++]);
                            }

                            // Steps back one so the outer loop's increment lands on the stopping
                            // token: for "-l a b -x", the loop ends with a at "-x", a-- moves
                            // back, and the for loop then processes "-x".
                            a--;
                            break;

                        case ArgumentType.String:
                            arguments[param.Long] = value;
                            break;

                        case ArgumentType.TrueFalse:

                            // Matching ignores case, so "YES" and "True" are accepted.
                            switch (value.ToLower())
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
                                    Error($"Invalid boolean value '{value}' for option '{arg}'.");
                                    break;
                            }
                            break;

                        case ArgumentType.Int32:
                            int ivalue;
                            // Values that do not fit in an int, such as "3000000000", fail
                            // TryParse and are reported.
                            if (int.TryParse(value, out ivalue))
                            {
                                arguments[param.Long] = ivalue;
                            }
                            else
                            {
                                Error($"Invalid integer value '{value}' for option '{arg}'.");
                            }

                            break;

                        default:
                            // Reached only for an ArgumentType value without a case above.
                            throw new InvalidDataException();

                    }

                }
            }

            if (errors.Any())
            {
                if (printErrors)
                {
                    foreach (var e in errors)
                    {
                        Console.Error.WriteLine("error: " + e);
                    }
                }
            }

            // True only when no error was recorded, counting errors added before Parse or by
            // earlier calls.
            return !(errors.Any());
        }

        /// <summary>
        /// Public, so callers can add their own validation messages; printing happens only inside
        /// Parse.
        /// </summary>
        public void Error(String error)
        {
            errors.Add(error);
        }

        /// <summary>
        /// Either name may be empty, but the long name is the storage key, so options sharing one
        /// long name share a value.
        /// </summary>
        public void Add(String shortCmd, String longCmd, ArgumentType type, String description, object defaultValue = null)
        {
            parameters.Add(new CommandArgument()
            {
                Short = shortCmd,
                Long = longCmd,
                Type = type,
                Description = description,
                Default = defaultValue
            });
        }

        public void Add(String text)
        {
            helpText.AppendLine(text);
        }

        public Boolean ContainsKey(String key)
        {
            // Unlike TryGetValue, an unknown key throws instead of returning false.
            CommandArgument param = parameters.SingleOrDefault(x => key == x.Short || key == x.Long);

            if (param == null)
            {
                throw new ArgumentException("Invalid key");
            }

            // Values are stored under long names, so this short-name check matches only when a
            // short name equals some option's long name.
            if (!string.IsNullOrWhiteSpace(param.Short) && arguments.ContainsKey(param.Short))
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(param.Long) && arguments.ContainsKey(param.Long))
            {
                return true;
            }

            return false;
        }

        public void PrintHelp()
        {
            var args = System.Environment.GetCommandLineArgs();

            Console.WriteLine(helpText);
            // The program name comes from the first process argument, minus directory and
            // extension.
            Console.WriteLine("Usage: " + Path.GetFileNameWithoutExtension(args[0]) + " [options] file...");
            Console.WriteLine("Options:");

            foreach (CommandArgument param in parameters)
            {
                string arg = param.Short;

                if (!string.IsNullOrEmpty(param.Long))
                {
                    // Joins both names as "short, long", or shows whichever one is present.
                    arg += (string.IsNullOrEmpty(arg) ? "" : ", ") + param.Long;
                }

                switch (param.Type)
                {
                    case ArgumentType.File:
                        arg += $" <file>";
                        break;

                    case ArgumentType.List:
                        arg += $" <list>";
                        break;

                    case ArgumentType.TrueFalse:
                        arg += " [true/yes/1/false/no/0]";
                        break;

                    case ArgumentType.String:
                        arg += " <arg>";
                        break;

                    case ArgumentType.Int32:
                        arg += " <arg>";
                        break;
                }

                // Description must be non-null; each newline starts a continuation line.
                String[] description = param.Description.Split('\n', StringSplitOptions.None);

                Console.WriteLine($"  {arg,-35} {description[0]}");

                for(int i=1; i<description.Length; i++) 
                {
                    // 38 spaces line up with the first line: two leading spaces, the 35-wide name
                    // column, then one space.
                    Console.WriteLine(new String(' ',38) + description[i]);
                }
            }
        }

        public bool TryGetValue(string key, out object? value)
        {
            var param = parameters.SingleOrDefault(x => key == x.Short || key == x.Long);

            if (param == null)
            {
                value = null;
                return false;
            }

            // Returns false for options that were registered but not given, without using their
            // default.
            return arguments.TryGetValue(param.Long, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return arguments.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One registered option; Type selects how Parse reads its value and which placeholder
        /// PrintHelp shows.
        /// </summary>
        private class CommandArgument
        {
            public string Short;
            public string Long;
            public ArgumentType Type;
            public string Description;
            public object Default;
        }
    }
}

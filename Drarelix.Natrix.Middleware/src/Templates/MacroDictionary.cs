/*
 * Maps macro names to replacement text and renders templates by substituting every ___NAME___
 * placeholder. The Set methods fill entries from the project name, the C options and the
 * parameters of a compiled object; GetCodeResource and CreateResource then take text from code
 * fragments or a writer callback and pass it through ReplaceMacros. Setting a key again overwrites
 * it, so the order of calls decides which value wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Middleware.Templates
{
    public class MacroDictionary: Dictionary<string,string>
    {
        public void SetMacro(string key, string value)
        {
            this[key] = value;
        }

        public void SetProjectNameMacros(string projectName)
        {
            SetMacro("PROJECT_NAME", projectName);
            SetMacro("PROJECT_NAME_PASCALCASE", projectName.ToPascalCase());
        }

        /// <summary>
        /// Keys are the upper-cased parameter names of the input and output functions; a later
        /// parameter with the same upper-cased name overwrites the earlier one's macros.
        /// </summary>
        public void SetDefaultMacros(Object.ObjectFile obj)
        {
            var parameters = obj.InputFunction.Parameters
                .Union(obj.OutputFunction.Parameters)
                .Distinct();

            foreach (var item in parameters)
            {
                var assignment = item.Assignment;
                var key = item.Name.ToUpper();
                SetMacro(key + "_SHAPE", assignment.Shape.GetShapeString("{", "}", ","));
                // A one-dimensional shape [10] gives "10,"; otherwise dimensions are listed
                // reversed, so [2,3] gives "3,2".
                SetMacro(key + "_SHAPE_LIST", 
                    assignment.Shape.Count == 1
                        ? $"{assignment.Shape[0]},"
                        : String.Join(",", assignment.Shape.Reverse().Select(x => x.ToString()))
                );
                SetMacro(key + "_COUNT", assignment.Shape.Flat.ToString());
                SetMacro(key + "_CTYPE", assignment.Type.GetCType());
            }
        }

        public void SetCMacros(COptions options)
        {
            SetMacro("PROJECT_PREFIX", options.ExternalPrefix);
            SetMacro("PROJECT_PREFIX_UPPER", options.ExternalPrefix.ToUpper());
        }

        public TextResource GetCodeResource(ICodeFragmentDictionary fragments, string path, params string[] fragmentKeys)
        {
            string content = fragments.ConstructString(fragmentKeys);

            return new TextResource(path, ReplaceMacros(content));
        }

        public TextResource CreateResource(string path, Action<System.IO.TextWriter> write)
        {
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                write(sw);
            }

            return new TextResource(path, ReplaceMacros(sb.ToString()));
        }

        /// <summary>
        /// Each call also stores today's UTC date in two macros. Replacement runs key by key over
        /// the growing text, so whether a value containing another placeholder gets expanded
        /// depends on enumeration order; for example PROJECT_NAME = "kws" turns
        /// "___PROJECT_NAME___" into "kws".
        /// </summary>
        public string ReplaceMacros(string content, string format = "___{0}___")
        {
            StringBuilder s = new StringBuilder(content);

            SetMacro("YYYY-MM-DD", DateTime.UtcNow.Date.ToString("yyyy-MM-dd"));
            SetMacro("YYYY_MM_DD", DateTime.UtcNow.Date.ToString("yyyy_MM_dd"));

            foreach (var (key, val) in this)
            {
                s.Replace(string.Format(format, key), val);
            }

            return s.ToString();
        }
    }
}

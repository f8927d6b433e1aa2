/*
 * Builds the single Makefile of a quantization project from macro-filled fragments, without
 * compiling a model. Tolerances, quantization mode, C prefix and input files are turned into
 * runner and tool option strings stored as macros, and the chosen Makefile sections are
 * concatenated. A separate external comparison test can be attached through a CModelCompareTest,
 * whose GetImcCommandLine supplies its options. Fragments come from a fresh ResourceManager
 * holding the embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Drarelix.Natrix.Backends;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.Middleware.Templates.Edge;
using Drarelix.Natrix.Middleware.Templates.PythonCCompareTest;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Middleware.Templates.Quantization
{
    public class QuantizationTemplate
    {
        public IEnumerable<TextResource> GetFiles(
            string modelFile,
            string inputFile,
            bool inputIsBatchFile,
            string cPrefix = null,
            bool timestampApi = false,
            double? maxAbsError = null,
            double? maxMeanError = null,
            double? argmaxError = null,
            double? relError = null,
            double? timestampError = null,
            string imcBoundsOptions = null,
            string imcModelOptions = null,
            string imcSharedOptions = null,
            bool integerOnly = false,
            CModelCompareTest? external = null,
            bool pythonBindings = false,
            bool inputDataFilesHaveHeader = true,
            bool inputDataFilesHaveTimestamps = true,
            bool includeQErrorChecks = false,
            bool batchIndividualTest = false)
        {
            var macro = new MacroDictionary();
            COptions cOptions = new();
            macro.SetCMacros(cOptions);

            // Section names in order: base, then qerror and pydist if requested, then one of
            // main_ext_test or main_int_test; each is prefixed with the Quantization Makefile path
            // below.
            List<string> make = new List<string>(){"base"};

            // The flag order here is abserr, meanerr, argmax, relerr, timestamp, then
            // batch-individual-test, which differs from CModelCompareTest's order.
            var testFlags = new StringBuilder();
            if(maxAbsError.HasValue)
            {
                testFlags.Append(" --test-abserr " + maxAbsError.Value.ToString(CultureInfo.InvariantCulture));
            }
            if(maxMeanError.HasValue)
            {
                testFlags.Append(" --test-meanerr " + maxMeanError.Value.ToString(CultureInfo.InvariantCulture));
            }
            if(argmaxError.HasValue)
            {
                testFlags.Append(" --test-argmax " + argmaxError.Value.ToString(CultureInfo.InvariantCulture));
            }
            if(relError.HasValue)
            {
                testFlags.Append(" --test-relerr " + relError.Value.ToString(CultureInfo.InvariantCulture));
            }
            if(timestampError.HasValue)
            {
                testFlags.Append(" --test-timestamp " + timestampError.Value.ToString(CultureInfo.InvariantCulture));
            }
            if(batchIndividualTest)
            {
                testFlags.Append(" --batch-individual-test");
            }

            // Integer-only mode adds options to the shared set and ignores timestampApi; otherwise
            // the model options get " --hybrid". Appending to a null option string yields just the
            // appended text.
            if(integerOnly)
            {
                imcSharedOptions += " --no-pre --no-softmax";
            }
            else
            {
                imcModelOptions += " --hybrid";

                if(timestampApi)
                {
                    imcSharedOptions += " --timestamp-api";
                }
            }

            // A non-empty prefix becomes " --prefix NAME"; an empty or null one is stored
            // unchanged.
            if(!string.IsNullOrEmpty(cPrefix))
            {
                cPrefix = " --prefix " + cPrefix;
            }

            // Spaces are escaped with a backslash for make, so "my data.csv" becomes "my\
            // data.csv"; headerFlag keeps a trailing space after each flag.
            inputFile = inputFile.Replace(" ", "\\ ");
            var headerFlag = "";
            if (!inputDataFilesHaveHeader) headerFlag += "--input-no-header ";
            if (!inputDataFilesHaveTimestamps) headerFlag += "--input-no-timestamp ";

            // A batch file is read with --batch in both steps; otherwise the bounds step writes
            // expected.data and the test step reads it back as the expected output, with --verbose
            // added to the test flags.
            if (inputIsBatchFile)
            {
                macro.SetMacro("RUNNER_BOUNDS", "--batch " + inputFile + " --batch-write " + headerFlag);
                macro.SetMacro("RUNNER_TEST", "--batch " + inputFile + " " + headerFlag);
            }
            else
            {
                testFlags.Append(" --verbose");
                macro.SetMacro("RUNNER_BOUNDS", "--input " + inputFile + " --output expected.data " + headerFlag);
                macro.SetMacro("RUNNER_TEST", "--input " + inputFile + " --expected expected.data " + headerFlag);
            }

            macro.SetMacro("TEST_FLAGS", testFlags.ToString());
            macro.SetMacro("MODEL_FILE", modelFile.Replace(" ", "\\ "));
            macro.SetMacro("IMC_BOUNDS", imcBoundsOptions);
            macro.SetMacro("IMC_MODEL", imcModelOptions);
            macro.SetMacro("IMC_SHARED", imcSharedOptions);
            macro.SetMacro("PREFIX", cPrefix);
            macro.SetProjectNameMacros("qmodel");

            if(includeQErrorChecks)
            {
                make.Add("qerror");
            }
            if(pythonBindings)
            {
                make.Add("pydist");
            }
            // The external test's file names are escaped like the model file, and its own command
            // line goes into EXT_TEST_OPT, separate from TEST_FLAGS.
            if(external != null)
            {
                macro.SetMacro("TEST_DATA_FILE", external.InputFile.Replace(" ", "\\ "));
                macro.SetMacro("TEST_EXPECTED_FILE", external.ExpectedFile.Replace(" ", "\\ "));
                macro.SetMacro("EXT_TEST_OPT", external.GetImcCommandLine());
                make.Add("main_ext_test");
            }
            else
            {
                make.Add("main_int_test");
            }

            var frags = new ResourceManager().Fragments;

            yield return macro.GetCodeResource(frags, "Makefile", make.Select(x => "/Templates/Quantization/Makefile:" + x).ToArray());
        }
    }
}

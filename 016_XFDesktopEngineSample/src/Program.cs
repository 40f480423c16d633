/*
 * Command-line front end that turns its arguments into rendering settings and runs the Ultrascale
 * engine over one or more input documents. Main handles the no-argument and help cases and hands
 * everything else to render, whose return value becomes the process exit code. render walks the
 * argument array in a fixed order: parameter string, input, template, then output. It blanks each
 * argument it consumes, so later passes and the positional fallbacks see only what is left. It
 * then splits the input on ';' and reuses one RenderingParameters object for every document,
 * opening a file stream per document (appending when merging) before calling Engine.Render.
 * Formats come from explicit options or, failing that, from file extensions through the two detect
 * helpers, which throw on any extension they do not list.
 */
using System;
using Galvavio.Ultrascale;

namespace XFDesktopEngineSample
{
    /// <summary>
    /// All members are static and keep no fields; the only state passed between steps is the args
    /// array that render changes in place and the locals inside render.
    /// </summary>
    class Program
    {
        /// <summary>
        /// With no arguments, usage goes to standard error and the exit code stays 0. Help is
        /// printed only when "-help" is the sole argument, so "-help" next to other arguments falls
        /// through to render.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 0) // nothing was specified
            {
                printUsage();
                return;
            }

            // requesting info about rendering parameters
            if (args.Length == 1 && args[0] == "-help")
            {
                printHelp();
                return;
            }

            // The exit status returned by render is the program's.
            Environment.ExitCode = render(args);
        }

        /// <summary>
        /// Returns 0 when every document rendered, and 1 when the -xsl path is missing, setting the
        /// template fails or any exception escapes. Other argument problems only print a message
        /// and parsing goes on. Consumed entries of args are overwritten with empty strings, so the
        /// caller's array is changed.
        /// </summary>
        static int render(string[] args)
        {
            // One try covers every step, so exceptions from the detect helpers, path handling,
            // file access and the engine all end in the handler at the bottom.
            try
            {
                // by default input contains all the filename arguments on command line
                string inFile = args[0];

                // process command line parameters
                string paramSource = "";
                // Only the first argument starting with "-parameters" is taken because of the
                // break; any later one stays in args.
                for (int i = 0; i != args.Length; i++)
                {
                    if (args[i].StartsWith("-parameters"))
                    {
                        // found a parameter list; save for future processing
                        paramSource = args[i];
                        // Blanking the entry keeps the output-name fallback, which skips empty
                        // entries, from taking the parameter string as a file name.
                        args[i] = string.Empty;
                        break;
                    }
                }

                // Parse runs before the option passes, so the inputFormat, templateName and
                // outputFormat assignments below take precedence over any values Parse gave those
                // fields.
                CommandLineParameters cmd = new CommandLineParameters();
                // parse common part of the parameters from full parameter string
                cmd.Parse(paramSource, true);

                // check for input file option
                string outFile = "";
                bool isInputFileSpecified = false;
                // Input options: each takes the next argument as the path, and if several appear
                // the last one wins. When the option is the final argument, only a message is
                // printed and the option is left unconsumed.
                for (int i = 0; i != args.Length; i++)
                {
                    if (args[i] == "-fo")
                    {
                        // This is true only when i is the last index. For example, with 4
                        // arguments, i = 3 gives 4 > 3, so there is no path to read.
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set input file.");
                        else
                        {
                            inFile = args[i+1];
                            // -fo forces XSL-FO whatever the file's extension is, and -xml below
                            // forces XML the same way.
                            cmd.inputFormat = Engine.InputFormat.XSLFO;
                            isInputFileSpecified = true;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    // The entry matched above was already blanked, so later comparisons in the
                    // same iteration cannot match it again.
                    if (args[i] == "-xml")
                    {
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set input file.");
                        else
                        {
                            inFile = args[i+1];
                            cmd.inputFormat = Engine.InputFormat.XML;
                            isInputFileSpecified = true;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-in")
                    {
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set input file.");
                        else
                        {
                            inFile = args[i + 1];
                            // A ';' separated list stays Unknown, so the render loop detects each file.
                            cmd.inputFormat = inFile.IndexOf(';') != -1 ? Engine.InputFormat.Unknown : detectInputFormat(inFile);
                            isInputFileSpecified = true;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                }
                // if the input file is not specified explicitly, assume the first parameter is the input file
                if (!isInputFileSpecified)
                {
                    // With no input option, the first argument is the input whatever it holds. If
                    // it was the parameter string it is already empty here, and detectInputFormat
                    // throws on the empty name, which the handler below reports.
                    inFile = args[0];
                    args[0] = string.Empty;
                    cmd.inputFormat = inFile.IndexOf(';') != -1 ? Engine.InputFormat.Unknown : detectInputFormat(inFile);
                }

                // Only prints a message; processing continues with the empty name.
                if (inFile.Length == 0)
                    Console.Error.WriteLine("Could not set input file");

                // The template pass runs after the input format is known, so the XML check after
                // it sees both the input format and the template.
                for (int i = 0; i != args.Length; i++)
                {
                    if (args[i] == "-xsl")
                    {
                        // the next argument is the path of the template
                        if (i + 1 > args.Length - 1)
                        {
                            // Unlike a missing input or output path, a missing template path stops
                            // the run at once with exit code 1.
                            Console.Error.WriteLine("Could not set XSL template.");
                            return 1;
                        }

                        string templatePath = args[i + 1];
                        try
                        {
                            // Setting the name sits in its own try, so a failure here is reported
                            // as a template load error and returns 1 instead of reaching the outer
                            // handler.
                            cmd.templateName = templatePath;
                            Console.Out.WriteLine(@"Using template '" + templatePath + @"'");
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(String.Format("Could not load XSL template: {0}", e.Message));
                            return 1;
                        }

                        args[i] = string.Empty;	// remove both filename and param
                        args[i + 1] = string.Empty;
                    }
                }

                // an XML input without any template is rendered as a WordML document
                if (cmd.inputFormat == Engine.InputFormat.XML && CommandLineParameters.IsNullOrEmpty(cmd.templateName) && CommandLineParameters.IsNullOrEmpty(cmd.serverTemplateID))
                {
                    // With no local template and no server template, XML input is handed to the
                    // engine as WordML rather than as template data.
                    cmd.inputFormat = Engine.InputFormat.WordML;
                }

                // Set only when the output name falls back to the input name; it then decides
                // whether the render loop names each document's output on its own.
                bool isDefaultOutputFormat = false;
                // Output options: -out takes the format from the extension, and every other option
                // fixes the format whatever the extension. Each match overwrites outFile and
                // outputFormat, so the last matching option in args wins.
                for (int i = 0; i != args.Length; i++)
                {
                    if (args[i] == "-out")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            // detectOutputFormat throws for extensions it does not list. For
                            // example, "-out page.html" fails while "-html page.html" sets HTML
                            // directly.
                            cmd.outputFormat = detectOutputFormat(outFile);
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }

                    if (args[i] == "-pdf")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.PDF;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-xps")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.XPS;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-afp")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.AFP;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-xap")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            // -xap is the one option whose name differs from its format; it
                            // selects Silverlight output.
                            cmd.outputFormat = Engine.OutputFormat.Silverlight;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-ps")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.POSTSCRIPT;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-tiff")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.TIFF;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-jpeg")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.JPEG;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-gif")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.GIF;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-png")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.PNG;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-svg")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.SVG;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-pptx")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.PPTX;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-epub")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.EPUB;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-wordml")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.WordML;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                    if (args[i] == "-html")
                    {
                        // the next argument is the path of the output file
                        if (i + 1 > args.Length - 1)
                            Console.Error.WriteLine("Could not set output file.");
                        else
                        {
                            outFile = args[i + 1];
                            cmd.outputFormat = Engine.OutputFormat.HTML;
                            args[i] = string.Empty;
                            args[i + 1] = string.Empty;
                        }
                    }
                }

                // check whether the first remaining non-empty argument is the name of the output document
                if (IsNullOrEmpty(outFile))
                {
                    // Runs only when no output option matched, and the first entry left unconsumed
                    // becomes the output. For example, "a.fo out.pdf" gives out.pdf, because a.fo
                    // was blanked as the positional input.
                    for (int i = 0; i != args.Length; i++)
                    {
                        if (!IsNullOrEmpty(args[i]))
                        {
                            outFile = args[i];
                            cmd.outputFormat = detectOutputFormat(outFile);
                            args[i] = "";
                            break;
                        }
                    }
                }

                // if the output document is still not set, use the default name
                if (IsNullOrEmpty(outFile))
                {
                    // Input "a.fo" becomes "a.pdf". For a list like "a.fo;b.fo", ChangeExtension
                    // replaces only the last extension and gives "a.fo;b.pdf", which the merge
                    // branch or the per-document naming below then replaces.
                    outFile = System.IO.Path.ChangeExtension(inFile, ".pdf");
                    cmd.outputFormat = Engine.OutputFormat.PDF;
                    // specified that the format was determined by default
                    isDefaultOutputFormat = true;
                }

                System.IO.Stream outStream = null;

                // The split happens only after all format decisions; a name without ';' yields a
                // one-element array.
                string[] inFiles = inFile.Split(';');
                // Taken from cmd as filled by Parse; the help example turns it on with
                // -parameters:merge=true.
                bool isMergeOperation = cmd.isMergeOperation;

                // change the output format if the user implicitly requested the merging of documents
                if (isDefaultOutputFormat)
                {
                    if (isMergeOperation)
                    {
                        // When merging, all documents go into one file named after the first
                        // input, so "a.fo;b.fo" gives "a.pdf". Clearing the flag stops the loop
                        // from renaming the output for each document.
                        outFile = System.IO.Path.ChangeExtension(inFiles[0], ".pdf");
                        isDefaultOutputFormat = false;
                    }
                }

                // One parameters object is created once and changed for each document, so any
                // field set in one iteration carries into the next.
                Galvavio.Ultrascale.RenderingParameters rp = cmd.GetRenderingParameters();

                for (int i = 0; i != inFiles.Length; i++)
                {
                    // default output file
                    string documentOutFile = outFile;

                    // only adjust the output file name if the user did not explicitly set the output
                    if (isDefaultOutputFormat)
                    {
                        // Without a merge and without an explicit output, each input gets its own
                        // PDF next to it. For example, "a.fo;b.docx" yields a.pdf and b.pdf.
                        documentOutFile = System.IO.Path.ChangeExtension(inFiles[i], ".pdf");
                    }

                    // input file name and directory
                    string localInFile = System.IO.Path.GetFullPath(inFiles[i]);
                    // GetFullPath runs first, so the directory passed as BaseUrl is absolute even
                    // for a bare name like "a.fo".
                    string baseUrl = System.IO.Path.GetDirectoryName(localInFile);

                    // set document ids for merge context shared cache
                    rp.InputBytesID = System.IO.Path.GetFileName(localInFile);
                    rp.OutputBytesID = System.IO.Path.GetFileName(documentOutFile);

                    rp.BaseUrl = baseUrl;

                    // determine the input format
                    Engine.InputFormat cmdInFormat = cmd.inputFormat;

                    // Unknown is set above for a ';' list, and each document's format then comes
                    // from its own extension through detectInputFormat.
                    if (cmdInFormat == Engine.InputFormat.Unknown)
                        cmdInFormat = detectInputFormat(localInFile);

                    Galvavio.Ultrascale.XmlDataSource ds = 
                        new Galvavio.Ultrascale.XmlDataSource(localInFile, cmdInFormat);

                    // Because rp is shared, a format set here in the first iteration stays for
                    // later documents and is not detected again.
                    if (rp.OutputFormat == Engine.OutputFormat.Unknown)
                        rp.OutputFormat = detectOutputFormat(documentOutFile);

                    // check whether this is the last document to be added into a group
                    if (isMergeOperation && i == inFiles.Length - 1)
                        rp.IsLastDocumentInMergeContext = true;

                    // print output
                    if (isMergeOperation)
                        Console.Out.WriteLine("Adding '{0}' into '{1}'", localInFile, documentOutFile);
                    else
                        Console.Out.WriteLine("Rendering '{0}' to '{1}'", localInFile, documentOutFile);

                    // The timed span covers creating the engine and rendering. With no printer
                    // name, output goes to a file stream opened with Create for the first document
                    // or any non-merge run, and with Append for later merge documents, so merged
                    // output builds up in one file. With a printer name, no file is opened and
                    // outStream is passed as it stands: null unless an earlier iteration assigned
                    // it.
                    DateTime start = DateTime.Now;

                    // create an engine
                    Galvavio.Ultrascale.Engine engine = new Galvavio.Ultrascale.Engine();

                    // render/spool the data source
                    if (rp.PrinterSettings.PrinterName.Length == 0)
                        using (outStream = new System.IO.FileStream(
                            documentOutFile, (i == 0 || isMergeOperation == false) ? System.IO.FileMode.Create : System.IO.FileMode.Append, System.IO.FileAccess.Write))
                            engine.Render(ds, outStream, rp);
                    else
                        engine.Render(ds, outStream, rp);

                    DateTime end = DateTime.Now;
                    TimeSpan span = end - start;

                    // The format string prints seconds to three decimals, so 1.5 seconds shows as
                    // 1.500.
                    Console.WriteLine("Took {0:0.000} seconds", span.TotalSeconds);
                }
            }
            catch (Exception e)
            {
                // Only messages are printed, with no stack traces, and only one level of inner
                // exception is shown.
                Console.Error.WriteLine("Error: " + e.Message);

                if (e.InnerException != null)
                {
                    Console.Error.WriteLine("--------------- Inner Exception ---------------");
                    Console.Error.WriteLine(e.InnerException.Message);
                }

                // Any exception, including one from an unlisted extension, ends the run with exit
                // code 1, and documents after the failing one are not rendered.
                return 1;
            }

            // Reached only when every document in the list rendered without an exception.
            Console.Out.WriteLine("Document(s) rendered successfully");

            return 0;
        }

        /// <summary>
        /// Maps an output name to a format by case-sensitive suffix, checked in order. For example,
        /// "scan.tif" gives TIFF and "doc.xml" gives WordML. Names ending in ".PDF", ".html",
        /// ".svg" or ".ps" throw, so those formats need their explicit options.
        /// </summary>
        private static Engine.OutputFormat detectOutputFormat(string outFile)
        {
            if (outFile.EndsWith(".pdf")) return Engine.OutputFormat.PDF;
            if (outFile.EndsWith(".xml")) return Engine.OutputFormat.WordML;
            if (outFile.EndsWith(".xps")) return Engine.OutputFormat.XPS;
            if (outFile.EndsWith(".tiff") || outFile.EndsWith(".tif")) return Engine.OutputFormat.TIFF;
            if (outFile.EndsWith(".gif")) return Engine.OutputFormat.GIF;
            if (outFile.EndsWith(".jpg") || outFile.EndsWith(".jpeg")) return Engine.OutputFormat.JPEG;
            if (outFile.EndsWith(".png")) return Engine.OutputFormat.PNG;
            if (outFile.EndsWith(".pptx")) return Engine.OutputFormat.PPTX;
            if (outFile.EndsWith(".epub")) return Engine.OutputFormat.EPUB;

            // Every call comes from inside render's try, so the user sees "Error: Unrecognized
            // output file extension." and the exit code is 1.
            throw new Exception("Unrecognized output file extension.");
        }

        /// <summary>
        /// Matching is case-sensitive, as above. ".doc" is read as WordML. ".docx" does not end with
        /// ".doc", so the two checks do not clash, and ".eps" and ".ps" both map to EPS. Any
        /// other extension throws.
        /// </summary>
        private static Engine.InputFormat detectInputFormat(string inFile)
        {
            if (inFile.EndsWith(".xml")) return Engine.InputFormat.XML;
            if (inFile.EndsWith(".doc")) return Engine.InputFormat.WordML;
            if (inFile.EndsWith(".fo")) return Engine.InputFormat.XSLFO;
            if (inFile.EndsWith(".svg")) return Engine.InputFormat.SVG;
            if (inFile.EndsWith(".docx")) return Engine.InputFormat.DocX;
            if (inFile.EndsWith(".pdf")) return Engine.InputFormat.PDF;
            if (inFile.EndsWith(".html") || inFile.EndsWith(".htm")) return Engine.InputFormat.HTML;
            if (inFile.EndsWith(".eps") || inFile.EndsWith(".ps")) return Engine.InputFormat.EPS;
            if (inFile.EndsWith(".dal")) return Engine.InputFormat.DAL;

            // As with output names, this surfaces through render's handler as an error message
            // with exit code 1.
            throw new Exception("Unrecognized input file extension.");
        }

        // print help details
        private static void printHelp()
        {
            // Help repeats the usage text, then adds the examples and the parameter list from
            // CommandLineParameters, all on standard error.
            printUsage();

            Console.Error.WriteLine("\nEXAMPLES:");
            Console.Error.WriteLine(@"Render an XSL-FO to PDF:");
            Console.Error.WriteLine(@"    XFDesktopEngineSample.exe -fo HelloWorld.fo -pdf HelloWorld.pdf");

            Console.Error.WriteLine(@"Render an XML to PDF with an XFD template:");
            Console.Error.WriteLine(@"    XFDesktopEngineSample.exe -xml HelloWorld.xml -xsl HelloWorld.xfd -pdf HelloWorld.pdf");

            Console.Error.WriteLine(@"Merging multiple documents into a PDF:");
            Console.Error.WriteLine(@"    XFDesktopEngineSample.exe -in Hello1.fo;Hello2.fo;Hello3.docx -pdf HelloWorld.pdf -parameters:merge=true");

            Console.Error.WriteLine("\nPARAMETERS:");

            CommandLineParameters.PrintSupportedParameters();
        }

        // print usage details
        private static void printUsage()
        {
            // Usage goes to standard error, so redirecting standard output does not capture it.
            Console.Error.WriteLine("\nXFDesktopEngineSample.exe - Renders XSL-FO into PDF, DOCX, PPTX ");

            Console.Error.WriteLine("\nUSAGE:");
            Console.Error.WriteLine("XFDesktopEngineSample.exe \n" +
                "    [-fo|-xml|-in] <inFile1>;<inFile2>;...;<inFileN> \n" +
                "    [-xsl <templateFile>] \n" +
                "    [-pdf|-xps|-foout|-tiff|-pptx|-epub|-out <outFile>] \n" +
                "    [-server <server>] \n" +
                "    [-port <port>] \n" +
                "    [-help]\n" +
                "    [-parameters:\"name1=value1;name2=value2;...;nameN=valueN\"]\n");
        }

        // check whether a string is null or empty
        private static bool IsNullOrEmpty(string str)
        {
            // Gives the same result as string.IsNullOrEmpty; render uses it to test outFile and
            // leftover arguments.
            return str == null || str.Length == 0;
        }

    }
}

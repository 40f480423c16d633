using System;
using System.Collections;
using Galvavio.Ultrascale;
using static Galvavio.Ultrascale.Engine;
namespace XFDesktopEngineSample
{
  /// <summary>
  /// Holds the parsed options between Parse and GetRenderingParameters. The fields at the end of
  /// the class supply the value of every option the input string omits, so an empty string yields a
  /// parameter set built entirely from those defaults.
  /// </summary>
  public class CommandLineParameters
  {
    //NOTE: A GUI would probably build this object from a user selected (or defaul) UI configuration

    // Parse command-line parameters and set up rendering parameters.  Note that user input is not
    // checked for validity, leading to poor error handling.
    /*
    
    merge=bool
    logfile=stringValue
    loglevel=none|errors|all
    resolution=intValue
    pageidx=intValue
    afpconverttograyscale=bool
    pdfconformance=PDF1.4|PDF_X|PDFA_1A|PDFA_1B
    pdfpermissions=stringValue
    pdfuserpassword=stringValue
    pdfownerpassword=stringValue
    imageerrors=throw|ignore|usestock
    encodercompressiontype=none|ccitt3|ccitt4|lzw|rle
    smoothingmode=default|antialias|none
    zoom=intValue
    username=stringValue
    password=stringValue
    servertemplateid=stringValue
    template=stringValue
    xsltparameters=(param1,value1)(param2,value2)
    xsltengine=MSXML|DOTNET
    languageid=stringValue
    pdfimagecompression=jpeg||flat
    pdfencryptionstrength=intValue
    printername=stringValue
    outputprintfile=stringValue
    htmlpagewidth=stringValue
    htmlpageheight=stringValue
    htmlpagemargintop=stringValue
    htmlpagemarginleft=stringValue
    htmlpagemarginright=stringValue
    htmlpagemarginbottom=stringValue
    htmlpageheadermargin=stringValue
    htmlpagefootermaring=stringValue
    htmlshowpagenumber=bool
    htmlshowtitle=bool
    htmlgeneratehtmltag=bool
    htmlusefixedbodywidth=bool
    renderedimagesbaseurl=stringValue
    renderedimagesoutputfolder=stringValue

    */
    public void Parse(string paramsList, bool printInfo)
    {
      // An empty list returns at once and leaves every field as it was. A null list is not tested
      // and fails on the Length read.
      if(paramsList.Length == 0)
        return;
      // The prefix is skipped but not checked. A non-empty string shorter than 12 characters makes
      // Substring throw ArgumentOutOfRangeException.
      paramsList = paramsList.Substring(12); // 'rendering://' is 12 characters

      // NOTE: We do not perform verify the parameter list actually conforms to expected syntax here, both
      //       for the sake of simplicity and to allow logging servers to parse the rendering URLs and add
      //       additional information to the list that the rendering engine may safely ignore

      foreach(string param in paramsList.Split(';')) {
        // Splitting on every '=' means a value that itself contains '=' yields three or more
        // parts, so that whole pair fails the count test below and is skipped with no message. A
        // piece with no '=' is skipped the same way, such as the empty piece after a trailing ';'.
        string[] splitParam = param.Split('=');
        if (splitParam.Length == 2) {

          // Names are matched exactly and case-sensitively, so "Zoom=2" is ignored, and names not
          // listed also fall through silently. When a name repeats, later pairs overwrite
          // single-value fields, while flag options accumulate.
          switch(splitParam[0]) {
          case "merge":
            // Only the exact lowercase "true" sets the flag. Any other value, "True" included,
            // leaves the field as it was, so this option cannot turn a merge off again.
            if(splitParam[1] == "true") {
               isMergeOperation = true;
               if (printInfo)
                 Console.Out.WriteLine("This is a 'merge' operation.");
            }
            break;
          case "logfile":
            // Unlike the other options, this one and loglevel write into the engine's global
            // settings at parse time rather than into this object. They take effect even if
            // GetRenderingParameters is never called.
            Galvavio.Ultrascale.Settings.Log.LogFile =  splitParam[1];
            if (printInfo)
              Console.Out.WriteLine(string.Format("Log file set to '{0}'.", splitParam[1]));
            break;
          case "loglevel":
            // The value is upper-cased before matching, so "errors" and "Errors" both work. An
            // unknown level leaves the global log level unchanged and prints no message.
            switch(splitParam[1].ToUpper()) {
              case "NONE":
                Galvavio.Ultrascale.Settings.Log.LogLevel =  LogLevel.None;
                if (printInfo)
                  Console.Out.WriteLine("Log level set to 'None'.");
                break;              
              case "ERRORS":
                Galvavio.Ultrascale.Settings.Log.LogLevel =  LogLevel.Errors;
                if (printInfo)
                  Console.Out.WriteLine("Log level set to 'Errors'.");
                break;              
              case "ALL":
                Galvavio.Ultrascale.Settings.Log.LogLevel =  LogLevel.All;
                if (printInfo)
                  Console.Out.WriteLine("Log level set to 'all'.");
                break;              
            }
            break;              
          case "resolution":
            // int.Parse throws FormatException on a non-numeric value and OverflowException
            // outside Int32 range. Both axes get the same value, e.g. "resolution=300" gives 300
            // for X and 300 for Y.
            xResolution = yResolution = int.Parse(splitParam[1]); // We start from the same resolution by default
            if (printInfo)
              Console.Out.WriteLine("X/Y resolution set to {0}.", xResolution);
            break;
          case "pageidx":
            // Stays at the field default of -1 unless this option is given; int.Parse throws on
            // non-numeric input.
            pageIdx = int.Parse(splitParam[1]);
            if (printInfo)
              Console.Out.WriteLine("Page index set to {0}.", pageIdx);
            break;
          case "afpconverttograyscale":
            if(splitParam[1] == "true") {
              // Flags are OR-ed into the field, so repeating the option cannot clear a flag that
              // is already set. The field starts with UseNativeRasterFonts, and that flag stays set.
              afpOutputFlags |= AFPFlags.ConvertColorsToGrayscale;
              if (printInfo)
                Console.Out.WriteLine("Flag Engine.AFPFlags.ConvertColorsToGrayscale is set.");
            }
            break;
          case "pdfconformance":
            // Each recognized level is OR-ed into pdfOutputFlags, so
            // "pdfconformance=PDF_X;pdfconformance=PDFA_1B" leaves both flags set. No flag can be
            // removed once added.
            switch(splitParam[1].ToUpper()) {
              case "PDF1.4":
                pdfOutputFlags |= PDFFlags.PDF14;
                if (printInfo)
                  Console.Out.WriteLine("Flag Engine.PDFFlags.PDF14 is set");
                break;
              case "PDF_X":
                pdfOutputFlags |= PDFFlags.PDFX;
                if (printInfo)
                  Console.Out.WriteLine("Flag Engine.PDFFlags.PDFX is set");
                break;
              case "PDFA_1A":
                pdfOutputFlags |= PDFFlags.PDFA_1A;
                if (printInfo)
                  Console.Out.WriteLine("Flag Engine.PDFFlags.PDFA_1A is set");
                break;
              case "PDFA_1B":
                pdfOutputFlags |= PDFFlags.PDFA_1B;
                if (printInfo)
                  Console.Out.WriteLine("Flag Engine.PDFFlags.PDFA_1B is set");
                break;
              default:
                if (printInfo)
                  Console.Out.WriteLine("Unrecognized pdf conformance");
                break;
            }
            break;
          case "pdfpermissions":
            // Tokens may be separated by commas, spaces or both. "AllowPrinting, AllowCopy" splits
            // into "AllowPrinting", "" and "AllowCopy", and the empty middle token reaches the
            // default branch and is reported as an unrecognized permission with an empty name.
            string[] elements = splitParam[1].Split(',', ' ');
            for(int i = 0; i < elements.Length; i++) {
              // Upper-casing makes permission names case-insensitive. Each match is OR-ed in, so
              // permissions only accumulate across repeated options.
              string element = elements[i].ToUpper();
              switch(element) {
              case "ALLOWPRINTING":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowPrinting;
                break;
              case "ALLOWMODIFYCONTENTS":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowModifyContents;
                break;
              case "ALLOWCOPY":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowCopy;
                break;
              case "ALLOWMODIFYANNOTATIONS":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowModifyAnnotations;
                break;
              case "ALLOWFILLIN":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowFillIn;
                break;
              case "ALLOWSCREENREADERS":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowScreenReaders;
                break;
              case "ALLOWASSEMBLY":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowAssembly;
                break;
              case "ALLOWDEGRADEDPRINTING":
                pdfPermissionsFlags|= PDFPermissionFlags.AllowDegradedPrinting;
                break;
              default:
                if (printInfo)
                  Console.Out.WriteLine(string.Format("Unrecognized PDF permission: {0}", elements[i]));
                break;
              }
            }
            // This message prints whenever printInfo is set, even if every token was unrecognized.
            if (printInfo)
              Console.Out.WriteLine("PDF permissions flags are set.");
            break;
          case "pdfuserpassword":
            // Stored exactly as given, and no message echoes the value; the owner password below
            // is handled the same way.
            pdfUserPassword = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("PDF user password is set");
            break;
          case "pdfownerpassword":
            pdfOwnerPassword = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("PDF owner password is set");
            break;
          case "printername":
            PrinterName = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Printer name set");
            break;
          case "outputprintfile":
            // GetRenderingParameters copies this into the printer settings only when it is
            // non-empty, so the default empty string leaves the printer settings' own value
            // untouched.
            outputPrintFile = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Output print file set to {0}", outputPrintFile);
            break;
          case "pdfencryptionstrength":
            // The number is stored before the range test, so a value such as 256 still reaches
            // GetRenderingParameters; the test only chooses which message is printed.
            // Convert.ToInt32 throws FormatException on non-numeric text.
            pdfEncryptionStrength = Convert.ToInt32(splitParam[1]);
            if(pdfEncryptionStrength == 40 || pdfEncryptionStrength == 128) {
               if (printInfo)
                 Console.Out.WriteLine("Encryption strength is set");
            }
            else {
              if (printInfo) {
                Console.Out.WriteLine("Valid values for encryption strength are 128 and 40. Encryption strength could not be set.");
              }
            }
            break;
          case "useresolverthread":
            // Accepts only the exact lowercase "true" or "false" and maps them to the same
            // Parallel and Serial types that referenceresolvertype sets. Any other value keeps the
            // current type, which is Parallel by default.
            if(splitParam[1] == "false") {
              referenceResolverType = ReferenceResolverType.Serial;
              if (printInfo)
                Console.Out.WriteLine("Serial resolver is enabled.");
            }
            else if(splitParam[1] == "true") {
              referenceResolverType = ReferenceResolverType.Parallel;
              if (printInfo)
                Console.Out.WriteLine("Resolver thread is enabled.");
            }
            break;
          case "referenceresolvertype":
            // Values are compared case-sensitively here, unlike most enumerated options, so
            // "Serial" is ignored and the previous type is kept.
            if(splitParam[1] == "parallel") {
              referenceResolverType = ReferenceResolverType.Parallel;
              if (printInfo)
                Console.Out.WriteLine("Resolver thread is enabled.");
            }
            else if(splitParam[1] == "serial") {
              referenceResolverType = ReferenceResolverType.Serial;
              if (printInfo)
                Console.Out.WriteLine("Serial resolver is enabled.");
            }
            else if(splitParam[1] == "disabled") {
              referenceResolverType = ReferenceResolverType.Disabled;
              if (printInfo)
                Console.Out.WriteLine("Reference resolving is disabled.");
            }
            break;
          case "preloaddocument":
            // Only "true" enables preloading, and no value turns it off again within the same
            // instance.
            if(splitParam[1] == "true") {
              preloadDocument = true;
              if (printInfo)
                Console.Out.WriteLine("Document will be loaded entirely in memory.");
            }
            break;
          case "imageerrors":
            // Values that are not recognized leave the previous mode in place. The default mode is
            // IgnoreAndDisplayImageNotFound.
            if(splitParam[1].ToUpper() == "THROW") {
              imgErrMode = ImageErrorsHandlingMode.ThrowError;
              if (printInfo)
                Console.Out.WriteLine("Image errors will be reported.");
            }
            else if(splitParam[1].ToUpper() == "IGNORE") {
              imgErrMode = ImageErrorsHandlingMode.Ignore;
              if (printInfo)
                Console.Out.WriteLine("Image errors will be ignored.");
            }
            else if(splitParam[1].ToUpper() == "USESTOCK") {
              imgErrMode = ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;
              if (printInfo)
                Console.Out.WriteLine("A stock image will be used whenever an image is not found.");
            }
            break;
          case "encodercompressiontype":
            // Matching is case-insensitive. An unrecognized value such as "jpeg" keeps the current
            // compression, None by default, and prints no message. The printed text echoes the
            // value as typed, not the enum name.
            if(splitParam[1].ToUpper() == "NONE") {
              encCompType = CompressionAlgorithm.None;
              if (printInfo)
                Console.Out.WriteLine("Compression set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "CCITT3") {
              encCompType = CompressionAlgorithm.CCITT3;
              if (printInfo)
                Console.Out.WriteLine("Compression set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "CCITT4") {
              encCompType = CompressionAlgorithm.CCITT4;
              if (printInfo)
                Console.Out.WriteLine("Compression set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "LZW") {
              encCompType = CompressionAlgorithm.LZW;
              if (printInfo)
                Console.Out.WriteLine("Compression set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "RLE") {
              encCompType = CompressionAlgorithm.RLE;
              if (printInfo)
                Console.Out.WriteLine("Compression set to {0}", splitParam[1]);
            }
            break;
          case "smoothingmode":
            // Follows the same pattern as the compression option: case-insensitive match, and
            // unknown values keep the current mode, which is Default unless changed.
            if(splitParam[1].ToUpper() == "DEFAULT") {
              smoothingMode = SmoothingMode.Default;
              if (printInfo)
                Console.Out.WriteLine("Smoothing mode set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "NONE") {
              smoothingMode = SmoothingMode.None;
              if (printInfo)
                Console.Out.WriteLine("Smoothing mode set to {0}", splitParam[1]);
            }
            else if(splitParam[1].ToUpper() == "ANTIALIAS") {
              smoothingMode = SmoothingMode.AntiAlias;
              if (printInfo)
                Console.Out.WriteLine("Smoothing mode set to {0}", splitParam[1]);
            }
            break;
          case "zoom":
            // The parsed integer is widened into the float field, so "zoom=2" stores 2.0.
            // Fractional text such as "1.5" makes int.Parse throw FormatException.
            zoom = int.Parse(splitParam[1]);
            if (printInfo)
              Console.Out.WriteLine("Zoom set to {0}.", zoom);
            break;            
          case "servertemplateid":
            // When non-empty, this takes priority over template in GetRenderingParameters, so
            // giving both selects the server template.
            serverTemplateID = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Using server template '{0}'.", serverTemplateID);
            break;
          case "username":
            userName = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Logging in as '{0}'.", userName);
            break;
          case "password":
            // No console echo is produced for the password, whatever printInfo is.
            password = splitParam[1];
            break;
          case "template":
            templateName = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Using client-specified template '{0}'.", templateName);
            break;
          case "xsltengine":
            // DOTNET and DOTNET20 both select the same engine. Any unrecognized value keeps the
            // current engine, which defaults to DotNet20.
            if(splitParam[1].ToUpper() == "DOTNET20" || splitParam[1].ToUpper() == "DOTNET") {
              // The warning in the final else branch prints even when printInfo is false, unlike
              // the messages for recognized engines.
              xsltEngine = XsltEngine.DotNet20;
              if (printInfo)
                Console.Out.WriteLine("Using .NET XSLT processing engine.");
            }
            else if(splitParam[1].ToUpper() == "SAXON") {
              xsltEngine = XsltEngine.Saxon;
              if (printInfo)
                Console.Out.WriteLine("Using Saxon XSLT processing engine.");
            }
            else if(splitParam[1].ToUpper() == "MSXML") {
              xsltEngine = XsltEngine.MSXML;
              if (printInfo)
                Console.Out.WriteLine("Using MSXML XSLT processing engine.");
            }
            else
              Console.WriteLine("Warning: Invalid XSLT engine option for user template, defaulting to .NET 2.0.");
            break;
          case "languageid":
            // Passed to whichever template constructor GetRenderingParameters calls; it has no
            // effect when no template is selected.
            languageID = splitParam[1];
            break;
          case "pdfimagecompression":
            // Matching is case-insensitive. Other values keep the current compression, which is
            // JPEG by default.
            if(splitParam[1].ToUpper() == "FLAT") {
              pdfImageCompression = PDFImageCompression.FLAT;
              if (printInfo)
                Console.Out.WriteLine("Using PDF Image compression FLAT.");
            }
            else if(splitParam[1].ToUpper() == "JPEG") {
              pdfImageCompression = PDFImageCompression.JPEG;
              if (printInfo)
                Console.Out.WriteLine("Using PDF Image compression JPEG.");
            }
            break;
          case "htmlpagewidth":
            // The eight page-size and margin options store their text lower-cased and unvalidated,
            // so "10MM" becomes "10mm". None of them prints a message.
            htmlInputSettings.PageWidth = splitParam[1].ToLower();
            break;
          case "htmlpageheight":
            htmlInputSettings.PageHeight = splitParam[1].ToLower();
            break;
          case "htmlpagemargintop":
            htmlInputSettings.PageMarginTop = splitParam[1].ToLower();
            break;
          case "htmlpagemarginleft":
            htmlInputSettings.PageMarginLeft = splitParam[1].ToLower();
            break;
          case "htmlpagemarginright":
            htmlInputSettings.PageMarginRight = splitParam[1].ToLower();
            break;
          case "htmlpagemarginbottom":
            htmlInputSettings.PageMarginBottom = splitParam[1].ToLower();
            break;
          case "htmlpageheadermargin":
            htmlInputSettings.PageHeaderMargin = splitParam[1].ToLower();
            break;
          case "htmlpagefootermaring":
            htmlInputSettings.PageFooterMargin = splitParam[1].ToLower();
            break;
          case "htmlshowpagenumber":
            // Unlike merge or preloaddocument, these HTML switches can be turned off. Any value
            // other than a case-insensitive "true", a typo included, sets false.
            if(splitParam[1].ToLower() == "true")
              htmlInputSettings.ShowPageNumber = true;
            else
              htmlInputSettings.ShowPageNumber = false;
            break;
          case "htmlshowtitle":
            if(splitParam[1].ToLower() == "true")
              htmlInputSettings.ShowTitle = true;
            else
              htmlInputSettings.ShowTitle = false;
            break;
          case "htmlgeneratehtmltag":
            if(splitParam[1].ToLower() == "true")
              htmlOutputSettings.GenerateHtmlDocument = true;
            else
              htmlOutputSettings.GenerateHtmlDocument = false;
            break;
          case "htmlusefixedbodywidth":
            if(splitParam[1].ToLower() == "true")
              htmlOutputSettings.UseFixedBodyWidth = true;
            else
              htmlOutputSettings.UseFixedBodyWidth = false;
            break;
          case "htmlhidestaticcontent":
            if(splitParam[1].ToLower() == "true")
              htmlOutputSettings.HideStaticContent = true;
            else
              htmlOutputSettings.HideStaticContent = false;
            break;
          case "renderedimagesbaseurl":
            // Stored as typed with no case change, unlike the HTML page-size values above.
            htmlOutputSettings.RenderedImagesBaseUrl = splitParam[1];
            if (printInfo)
              Console.Out.WriteLine("Rendered images base url set to {0}", splitParam[1]);
            break;

          case "renderedimagesoutputfolder":
            htmlOutputSettings.RenderedImagesOutputFolder = splitParam[1];
           if (printInfo)
              Console.Out.WriteLine("Rendered images output folder set to {0}", splitParam[1]);
            break;
          
          case "xsltparameters":
            // Splitting on both parentheses turns "(a,1)(b,2)" into "", "a,1", "", "b,2" and "".
            // The empty pieces are skipped below, so each remaining piece is one "key,value" pair
            // without its parentheses.
            string[] parameters = splitParam[1].Trim().Split(')','(');

            foreach(string parameter in parameters)
            {
              // Trimming only removes outer spaces: "( a , 1 )" yields "a , 1", and the spaces
              // around the comma end up in the key and the value.
              string currParameter = parameter.Trim();
              if (currParameter == "")
                continue;

              // Remove start and end characters of the parameter declaration
              if(currParameter.StartsWith("(") && currParameter.Length > 1 )
                currParameter = currParameter.Substring(1);
              if(currParameter.EndsWith(")") && currParameter.Length > 1 )
                currParameter = currParameter.Substring(0, currParameter.Length - 2);
              
              // If there is a comma we found a key-value pair
              if(currParameter.IndexOf(',') != -1)
              {
                // Only the first comma divides key from value, so "a,1,2" gives key "a" and value
                // "1,2". A piece with no comma is dropped.
                int commaPos = currParameter.IndexOf(',');

              //  There is no key or value
                if(commaPos == 0 || commaPos == currParameter.Length-1)
                  continue;

                string key = currParameter.Substring(0, commaPos);
                string value = currParameter.Substring(commaPos+1);
                // Hashtable.Add throws ArgumentException when a key appears twice. That applies
                // within one option or across repeated xsltparameters options, since the table is
                // never cleared.
                xsltParameters.Add(key, value);
              }
            }

            break;
          }
        }
      }
    }

    public RenderingParameters GetRenderingParameters()
    {
      // Each call builds a new RenderingParameters from the current field values. Calling this
      // before Parse yields the field defaults.
      RenderingParameters parameters = new RenderingParameters();
      // outputFormat is a public field that Parse never assigns, so the caller must set it
      // beforehand.
      parameters.OutputFormat = outputFormat;
      parameters.XResolution = xResolution;
      parameters.YResolution = yResolution;
      parameters.AFPOutputFlags = afpOutputFlags;
      parameters.PDFOutputFlags = pdfOutputFlags;
      parameters.ReferenceResolverType = referenceResolverType;
      parameters.PreloadDocument = preloadDocument;
      parameters.ImageErrorsHandlingMode = imgErrMode;
      parameters.CompressionAlgorithm = encCompType;
      parameters.SmoothingMode = smoothingMode;
      parameters.ZoomFactor = zoom;

      // A non-empty server template ID wins. Otherwise a non-empty local template name is used
      // together with the chosen XSLT engine. If both are empty, Template is left as
      // RenderingParameters sets it. Whichever template is built receives the same xsltParameters
      // table and language ID.
      if(!IsNullOrEmpty(serverTemplateID))
      {
        ServerDocumentTemplate template = new ServerDocumentTemplate(serverTemplateID, xsltParameters, languageID);
        parameters.Template = template;
      }
      else if(!IsNullOrEmpty(templateName))
      {
        LocalDocumentTemplate template = new LocalDocumentTemplate(templateName, xsltParameters, xsltEngine, languageID);
        parameters.Template = template;
      }

      // userName is "Guest" and password is an empty string when neither option was given.
      parameters.UserName = this.userName;
      parameters.Password =this.password;
      parameters.PDFUserPassword = this.pdfUserPassword;
      parameters.PDFOwnerPassword = this.pdfOwnerPassword;
      parameters.PDFEncryptionStrength = this.pdfEncryptionStrength;

      parameters.PrinterSettings.PrinterName = this.PrinterName;
      // outputPrintFile is never null here, because the field starts as "" and Parse only stores
      // results of Split.
      if(outputPrintFile.Length != 0)
        parameters.PrinterSettings.OutputPrintFile = this.outputPrintFile;

      parameters.PDFOutputPermissionFlags =  pdfPermissionsFlags;
      parameters.PDFImageCompression = pdfImageCompression;
      parameters.HtmlInputSettings = htmlInputSettings;
      parameters.HtmlOutputSettings = htmlOutputSettings;
      parameters.PageIdx = pageIdx;

      // A merge context ID is requested only when merge=true was parsed, and each call of this
      // method makes its own request to the engine.
      if(isMergeOperation)
        parameters.MergeContextID = Engine.GetNewMergeContextID();

      return parameters;
    }

    public static void PrintSupportedParameters()
    {
      // Writes to standard error, one option per line with a four-space indent; the final line
      // adds an extra newline.
      Console.Error.WriteLine("    merge=boolValue");
      Console.Error.WriteLine("    logfile=stringValue");
      Console.Error.WriteLine("    loglevel=none|errors|all");
      Console.Error.WriteLine("    resolution=intValue");
      Console.Error.WriteLine("    pageidx=intValue");
      Console.Error.WriteLine("    afpconverttograyscale=boolValue");
      Console.Error.WriteLine("    referenceresolvertype=parallel|serial|disabled");
      Console.Error.WriteLine("    preloaddocument=boolValue");
      Console.Error.WriteLine("    imageerrors=throw|ignore|usestock");
      Console.Error.WriteLine("    encodercompressiontype=none|ccitt3|ccitt4|lzw|rle");
      Console.Error.WriteLine("    smoothingmode=default|none|antialias");
      Console.Error.WriteLine("    zoom=intValue");
      Console.Error.WriteLine("    username=stringValue");
      Console.Error.WriteLine("    password=stringValue");
      Console.Error.WriteLine("    servertemplateid=stringValue");
      Console.Error.WriteLine("    template=stringValue");
      Console.Error.WriteLine("    xsltparameters=(param1,value1)(param2,value2)");
      Console.Error.WriteLine("    xsltengine=MSXML|DOTNET|SAXON");
      Console.Error.WriteLine("    languageid=stringValue");
      Console.Error.WriteLine("    pdfconformance=PDF1.4|PDF_X|PDFA_1A|PDFA_1B");
      Console.Error.WriteLine("    pdfpermissions=stringValue");
      Console.Error.WriteLine("    pdfuserpassword=stringValue");
      Console.Error.WriteLine("    pdfownerpassword=stringValue");
      Console.Error.WriteLine("    pdfimagecompression=jpeg|flat");
      Console.Error.WriteLine("    pdfencryptionstrength=intValue");
      Console.Error.WriteLine("    printername=stringValue");
      Console.Error.WriteLine("    outputprintfile=stringValue");
      Console.Error.WriteLine("    htmlpagewidth=stringValue");
      Console.Error.WriteLine("    htmlpageheight=stringValue");
      Console.Error.WriteLine("    htmlpagemargintop=stringValue");
      Console.Error.WriteLine("    htmlpagemarginleft=stringValue");
      Console.Error.WriteLine("    htmlpagemarginright=stringValue");
      Console.Error.WriteLine("    htmlpagemarginbottom=stringValue");
      Console.Error.WriteLine("    htmlpageheadermargin=stringValue");
      Console.Error.WriteLine("    htmlpagefootermaring=stringValue");
      Console.Error.WriteLine("    htmlshowpagenumber=boolValue");
      Console.Error.WriteLine("    htmlshowtitle=boolValue");
      Console.Error.WriteLine("    htmlgeneratehtmltag=boolValue");
      Console.Error.WriteLine("    htmlusefixedbodywidth=boolValue");
      Console.Error.WriteLine("    renderedimagesbaseurl=stringValue");
      Console.Error.WriteLine("    renderedimagesoutputfolder=stringValue\n");
    }

    //Added this funtion because String.IsNullOrEmpty() is NOT in framework 1.1
    internal static bool IsNullOrEmpty(string str)
    {
      // GetRenderingParameters uses this to choose the template. It returns true only for null or
      // length zero, so a string of spaces counts as non-empty.
      return((str==null) || (str.Length ==0));
    }

    public InputFormat  inputFormat;
    public OutputFormat outputFormat;
    public bool         isMergeOperation;
    private int   xResolution;
    private int   yResolution;
    /// <summary>
    /// -1 is the value passed on as PageIdx when pageidx is absent.
    /// </summary>
    private int   pageIdx = -1;

    /// <summary>
    /// Starts with UseNativeRasterFonts set, and Parse can only OR further flags in.
    /// </summary>
    private AFPFlags  afpOutputFlags = AFPFlags.UseNativeRasterFonts;
    private PDFFlags  pdfOutputFlags;        
    
    private PDFPermissionFlags  pdfPermissionsFlags;    
    /// <summary>
    /// 40 is used when pdfencryptionstrength is absent.
    /// </summary>
    private int                 pdfEncryptionStrength = 40;

    /// <summary>
    /// Stays Parallel unless useresolverthread or referenceresolvertype changes it.
    /// </summary>
    private ReferenceResolverType referenceResolverType = ReferenceResolverType.Parallel;
    private bool preloadDocument;

    private ImageErrorsHandlingMode imgErrMode = ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;

    private CompressionAlgorithm encCompType = CompressionAlgorithm.None;

    /// <summary>
    /// Public and initialized to "", so a caller can also set the template directly; IsNullOrEmpty
    /// treats "" as no template.
    /// </summary>
    public string templateName = "";
    public string serverTemplateID = "";

    private SmoothingMode smoothingMode = SmoothingMode.Default;

    /// <summary>
    /// Parse fills this float through int.Parse, so only whole numbers come from the option string.
    /// </summary>
    private float zoom = 1.0f;

    private string userName = "Guest";
    private string password = "";
    private XsltEngine xsltEngine = XsltEngine.DotNet20;

    private string languageID = "";

    private string pdfUserPassword = "";
    private string pdfOwnerPassword = "";

    public string PrinterName = "";
    private string outputPrintFile = "";
    
    private PDFImageCompression pdfImageCompression = PDFImageCompression.JPEG;

    /// <summary>
    /// Both settings objects are created once per instance and filled one property at a time by the
    /// html options, then assigned to the result in GetRenderingParameters.
    /// </summary>
    private HtmlInputSettings htmlInputSettings = new HtmlInputSettings();
    private HtmlOutputSettings htmlOutputSettings = new HtmlOutputSettings();

    /// <summary>
    /// Filled by xsltparameters and never cleared, so pairs accumulate across Parse calls on one
    /// instance.
    /// </summary>
    private Hashtable xsltParameters = new Hashtable();
  }
}

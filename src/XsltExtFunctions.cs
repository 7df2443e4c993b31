using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
    /// <summary>
    /// Registered as an XSLT extension object under two namespaces. Stylesheets bind to its public
    /// method names and parameter types, so renaming or retyping them breaks those stylesheets.
    /// </summary>
    class XsltExtFunctions
    {
        /// <summary>
        /// Locate the XSLT stylesheet file given a relative path, the base path, or the style sheet name and
        /// the XSLT lookup path.
        /// </summary>
        /// <param name="inputUrl">The relative xsl stylesheet path.</param>
        /// <param name="baseUri">The base URI path.</param>
        /// <param name="baseStylesheetName">The base stylesheet name.</param>
        /// <returns></returns>
        static String LocateXsltStyleSheet(String inputUrl, String baseUri, String baseStylesheetName)
        {
            // baseUri must parse as an absolute URI, otherwise this constructor throws before any
            // lookup. inputUrl is then resolved against it.
            Uri bUri = new Uri(baseUri);
            Uri inpUri = new Uri(bUri, inputUrl);

            /// For remote Uri, just return the abosolute URI
            if (inpUri.IsAbsoluteUri && !String.Equals(inpUri.Scheme, Uri.UriSchemeFile))
            {
                // Remote stylesheets are returned as-is, without any existence check.
                return inpUri.AbsoluteUri;
            }

            /// Use the abosolute URI, it it is resolvable.
            String absFileName = inpUri.LocalPath;
            // Local files win first when the resolved path exists.
            if (File.Exists(absFileName))
            {
                return absFileName;
            }

            /// Use the Base stylesheet name, if it is specified, as the new base.
            if (!String.IsNullOrEmpty(baseStylesheetName))
            {
                Uri bssUri = new Uri(bUri, baseStylesheetName);

                inpUri = new Uri(bssUri, inputUrl);
                absFileName = inpUri.LocalPath;

                if (File.Exists(absFileName))
                {
                    return absFileName;
                }
            }

            XmlElement locationsEl = (XmlElement) Utils.XsltLocationDoc.SelectSingleNode(XsltTransformationLocationsNode);
            // Embedded is searched before NonEmbedded, so a name found under both resolves to the
            // Embedded location.
            String[] embOptions = { "Embedded", "NonEmbedded" };

            foreach (String cxt in embOptions)
            {
                XmlNode paths = locationsEl.SelectSingleNode(cxt);
                if (paths == null)
                    continue;

                XmlNodeList pathNodeL = paths.SelectNodes("Path");
                foreach (XmlNode pathNode in pathNodeL)
                {
                    String pStr = "";
                    bool rel = false;

                    // Non-element nodes leave pStr empty and rel false.
                    XmlElement pathEl = pathNode as XmlElement;
                    if (pathEl != null)
                    {
                        pStr = pathEl.GetAttribute("LookUpPath");
                        String rStr = pathEl.GetAttribute("Relative");
                        // The comparison is ordinal against "True", so a lowercase "true" counts
                        // as not relative.
                        rel = String.Equals(rStr, Boolean.TrueString);
                    }

                    try
                    {
                        // new Uri(string) throws for a relative path, so relative entries reach
                        // the catch and are kept. Rooted local paths parse as file URIs and are
                        // kept too; only absolute URIs with other schemes are skipped.
                        Uri pUri = new Uri(pStr);
                        /// Skip remote URI paths if they are not used for embedded styles
                        if (pUri.IsAbsoluteUri && String.Equals(pUri.Scheme, Uri.UriSchemeFile))
                        {
                            ;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    catch (UriFormatException)
                    {
                    }


                    // Entries not marked Relative and not rooted are anchored under the resources
                    // install directory. pStr keeps that anchored value for the checks below.
                    if (!rel)
                    {

                        if (!Path.IsPathRooted(pStr))
                        {
                            pStr = Path.Combine(Utils.GetResourcesInstalldir(), pStr);
                            absFileName = Path.Combine(pStr, inputUrl);
                            if (File.Exists(absFileName))
                            {
                                return absFileName;
                            }

                        }
                    }

                    /// For relative path, use the supplied path first.
                    if (File.Exists(Path.Combine(pStr, inputUrl)))
                    {
                        // For entries marked Relative, pStr is used as written, so File.Exists
                        // resolves it against the process's current directory.
                        return Path.Combine(pStr, inputUrl);
                    }

                    // Last fallback: a subfolder named baseStylesheetName under the lookup path.
                    if (!String.IsNullOrEmpty(baseStylesheetName))
                    {
                        String absPath = Path.Combine(pStr, baseStylesheetName);
                        String fn = Path.Combine(absPath, inputUrl);
                        if (File.Exists(fn))
                        {
                            return fn;
                        }

                    }
                }
            }

            // This plain exception is wrapped by TranslateXmlFromStyleSheet into its formatted
            // XsltException.
            throw new Exception(Utils.GetResString("IDS_XSLT_NOT_FOUND"));
        }

        /// The list of supported locations is contained in XSLTransformationLocations.xml.
        const String XsltTransformationLocationsNode = "/XSLTransformationLocations";

        #region Public string processing methods

        /// <summary>
        /// Translate the current node of the input with the given stylesheet.
        /// </summary>
        /// <param name="xv"></param>
        /// <param name="styleSheet"></param>
        /// <param name="baseUri"></param>
        /// <returns></returns>
        public static XPathNavigator TranslateXmlFromStyleSheet(XPathNodeIterator xv, String styleSheet, String baseUri)
        {
            ///  A string composed of: 
            ///  1. URI of the stylesheet.
            ///  2. URI of the source document.
            ///  3. URI of the result document.
            ///  4. Message describing the translation error.
            ///  
            String transErrorMessageFormat = Utils.GetResString("IDS_XSL_TRANS_ERRORMESSAGE_FORMAT");
            // Stays empty until the stylesheet is located, so a location failure reports an empty
            // stylesheet URI.
            String xsltUriString = "";


            /// Check that 'styleSheet' argument was supplied.
            if (String.IsNullOrEmpty(styleSheet))
            {
                String emptyXsltParameterString = Utils.GetResString("IDS_XSL_TRANS_EMPTY_STYLESHEET");
                throw new XsltException(emptyXsltParameterString, 1);
            }

            /// The 'styleSheet' argument defines the URI to locate the stylesheet.
            ///
            XmlReader xsltReader = null;
            XmlReader srcReader = null;
            XmlReader resReader = null;

            try
            {
                // Resolved first, so every later step works with a concrete path or remote URI.
                styleSheet = XsltExtFunctions.LocateXsltStyleSheet(styleSheet, baseUri, null);
                xsltUriString = styleSheet;

                /// The iterator has not started: move to the first node before reading it.
                xv.MoveNext();
                // Only the first node of xv is translated; any later nodes are ignored.
                srcReader = xv.Current.ReadSubtree();

                /// Load the style sheet.
                XslCompiledTransform xfrm = new XslCompiledTransform();
                /// A stylesheet from a remote URI may use neither document() nor script.
                XsltSettings settings = File.Exists(styleSheet) ? new XsltSettings(true, true) : XsltSettings.Default;

                // Loading through a reader makes relative includes resolve against the reader's
                // base URI, which is the located stylesheet.
                xsltReader = XmlReader.Create(styleSheet);
                xfrm.Load(xsltReader, settings, new XmlUrlResolver());

                /// Add the extension objects.
                XsltArgumentList args = new XsltArgumentList();

                // The same namespaces as XSLTranslator, so a nested stylesheet can call these
                // functions again, including this one.
                args.AddExtensionObject("http://www.esri.com/metadata/", new XsltExtFunctions());
                args.AddExtensionObject("http://www.esri.com/metadata/res/", new XsltExtFunctions());

                /// We cannot transform directly to an XpathNavigator via xfrm.Transform(inDoc, args, xsltOutDoc.CreateNavigator())
                /// because the transformed document needs to be modified.
                XmlDocument resultDoc = new XmlDocument();
                using (XmlWriter writer = resultDoc.CreateNavigator().AppendChild())
                {
                    xfrm.Transform(srcReader, args, writer);
                }

                XsltExtFunctions.SubstituteXsltResourceStrings(resultDoc);

                // XPathDocument reads the whole reader in its constructor. Closing resReader in
                // the finally block, after the return value is built, therefore leaves the
                // navigator usable.
                resReader = new XmlNodeReader(resultDoc);
                XPathDocument translatedXpathDoc = new XPathDocument(resReader);
                XPathNavigator nav = translatedXpathDoc.CreateNavigator();

                return nav;
            }
            catch (Exception e)
            {
                /// Catch any exceptions and re-throw them as an Xslt exception containing:
                /// - URI to stylesheet
                /// - URI to the original source document
                /// - URI to the stylesheet result
                /// - The exception message
                ///
                String resultUriString = System.Guid.NewGuid().GetHashCode().ToString();

                // No result document exists on failure, so a number from a fresh GUID's hash fills
                // the result slot of the message. The iterator position fills the source slot.
                String errMessage = String.Format(
                        transErrorMessageFormat,
                        xsltUriString, xv.CurrentPosition, resultUriString, e.Message);

                throw new XsltException(errMessage, 1);
            }
            finally
            {
                // Any of the readers may still be null when the failure happened before it was
                // created.
                if (xsltReader != null)
                {
                    xsltReader.Close();
                }

                if (srcReader != null)
                {
                    srcReader.Close();
                }

                if (resReader != null)
                {
                    resReader.Close();
                }

            }            
        }

        /// <summary>
        /// Check if an element exists in an input node iterator
        /// </summary>
        /// <param name="xv"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static bool ContainsElement(XPathNodeIterator xv, String elementName)
        {
            /// Check that the input exists.
            ///
            if (xv == null)
            {
                String nullArgsString = Utils.GetResString("IDS_XSL_TRANS_NONEXIS_INPUT");
                throw new XsltException(nullArgsString, 1);
            }

            /// Check that 'elementName' argument was supplied.
            ///
            if (String.IsNullOrEmpty(elementName))
            {
                String nullElementName = Utils.GetResString("IDS_XSL_TRANS_EMPTY_ELEMENT");
                throw new XsltException(nullElementName, 2);
            }

            /// Check each node in the iterator.
            ///
            while (xv.MoveNext())
            {
                /// If the nmae of the element matches the string, return true.
                ///
                if (String.Equals(xv.Current.Name, elementName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Returns at the first match and leaves xv positioned there; with no match xv
                    // is exhausted. The comparison is on the qualified name, so "gmd:title" does
                    // not match "title".
                    return true;            
                }
            }

            /// If exited the while, the input iterator doesn't contain the node.
            ///
            return false;
        }


        /// <summary>
        /// Check if a string has a particular prefix.
        /// </summary>
        /// <param name="detStr"></param>
        /// <param name="preStr"></param>
        /// <returns></returns>
        public static bool HasPrefix(String detStr, String preStr)
        {
            /// Check that 'detstr' argument was supplied.
            ///
            if (detStr == null)
            {
                String nullDetString = Utils.GetResString("IDS_XSL_PARAM_NULL_DETSTR");
                throw new XsltException(nullDetString, 1);
            }

            /// Check that 'preStr' argument was supplied.
            ///
            if (preStr == null)
            {
                String nullPreString = Utils.GetResString("IDS_XSL_PARAM_NULL_PRESTR");
                throw new XsltException(nullPreString, 2);
            }

            // An empty preStr always yields true. StartsWith(string) compares using the current
            // culture.
            return detStr.StartsWith(preStr);       
        }


        /// <summary>
        /// Remove a prefix from a string.
        /// </summary>
        /// <param name="srcStr"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static String RemovePrefix(String srcStr, String prefix)
        {
            /// Check that 'srcStr' argument was supplied.
            ///
            if (srcStr == null)
            {
                String nullSrcString = Utils.GetResString("IDS_XSL_PARAM_NULL_SRCSTR");
                throw new XsltException(nullSrcString, 1);
            }

            /// Check that 'prefix' argument was supplied.
            ///
            if (prefix == null)
            {
                String nullPrefixString = Utils.GetResString("IDS_XSL_PARAM_NULL_PREFIX");
                throw new XsltException(nullPrefixString, 2);
            }

            /// Check if the source string has the prefix.
            ///
            if (srcStr.StartsWith(prefix))
            {
                // For example, "file:abc" with prefix "file:" gives "abc". A string without the
                // prefix comes back unchanged.
                return srcStr.Substring(prefix.Length);
            }
            else
            {
                return srcStr;            
            }
        }

        /// <summary>
        /// Convert a lower cased string to use proper (or title) cased notation.
        /// Here's a quote from http://www.answers.com/topic/title-case 
        /// "Title case is a style of capitalization used only in English.
        /// It is similar to sentence case, but every word in the string,
        /// except articles, coordinating conjunctions, prepositions,
        /// with fewer than five letters, and modal and form-to-be verbs,
        /// is capitalized."
        /// </summary>
        /// <param name="subStr"></param>
        /// <returns></returns>
        public static String ToPropCase(String subStr)
        {
            /// Check that 'subStr' argument was supplied.
            ///
            if (subStr == null)
            {
                String nullSubString = Utils.GetResString("IDS_XSL_PARAM_NULL_SUBSTR");
                throw new XsltException(nullSubString, 1);
            }

            /// Porper case the keyword.
            System.Globalization.CultureInfo cultInfo = new System.Globalization.CultureInfo("en-US", false);
            // Lowercasing with a fixed en-US culture keeps the result independent of the thread's
            // culture.
            StringBuilder properKeywdBuilder = new StringBuilder(subStr.ToLower(cultInfo));

            /// Empty string, returns.
            if (properKeywdBuilder.Length < 1)
                return Utils.EmptyString ;
            

            // Example: "THE LORD OF THE RINGS" becomes "the lord of the rings", then "The Lord of
            // the Rings".
            return XsltExtFunctions.TransformString(properKeywdBuilder.ToString());
        }

        #endregion

        #region String resource lookup

        /// <summary>
        /// Look up an XSLT resource string by its id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetString(string id)
        {
            // The XPath below is absolute, so the query covers the whole override document.
            XmlElement root = Utils.ResourceOverrideDoc.DocumentElement;

            /// get all XSLT Resource nodes and search thru all resource node class for each match
            string xpath = "/XsltResources/Resource";
            XmlNodeList resourceNodeList =  root.SelectNodes(xpath);
            if (resourceNodeList == null) return Utils.EmptyString;

            string resString = Utils.EmptyString;
            foreach (XmlNode resourceNode in resourceNodeList)
            {
                // A missing attribute yields an empty string. The first Resource element with a
                // non-empty value for id wins, in document order.
                resString = (resourceNode as XmlElement).GetAttribute(id);
                if (resString != null && resString.Length > 0)
                {
                    return resString;
                }

                /// didn't find a match in this class, try next class
            }

            /// return empty string not found
            return resString;
        }
        /// <summary>
        /// Both patterns are greedy and match only the escaped forms "&amp;lt;" and "&amp;gt;". In
        /// "&amp;lt;a&amp;gt; and &amp;lt;b&amp;gt;", one match spans from the first "&amp;lt;" to
        /// the last "&amp;gt;". '.' does not cross line breaks, so each line is matched separately.
        /// </summary>
        const string RESPATTERN = @"\&lt;.*\&gt;";
        const string ESRI_RESPPATTERN = @"\&lt;esri.*\&gt;";
        public static void SubstituteXsltResourceStrings(XmlDocument xsltResultDoc)
        {
            /// The substitution occurs through an xpath 
            /// The text nodes are selected from the document they are replaced in, so that the indices match.
            XPathNavigator nav = xsltResultDoc.CreateNavigator();
            // Collection and replacement are split: values are gathered while iterating, and nodes
            // are changed only after the iteration ends.
            XPathNodeIterator nodeIter = nav.Select(@"//text()");
            List<string> replacements = new List<string>();
            List<int> nodeIndexList = new List<int>();
            while (nodeIter.MoveNext())
            {
                XPathNavigator node = nodeIter.Current;
                string docStr = node.Value;
                // Matcher returns the match text unchanged, so this pass records the node with its
                // value as it is.
                if (System.Text.RegularExpressions.Regex.IsMatch(docStr, RESPATTERN))
                {
                    System.Text.RegularExpressions.MatchEvaluator evaluator = XsltExtFunctions.MatchEvaluator;
                    string replStr = System.Text.RegularExpressions.Regex.Replace(docStr, RESPATTERN, evaluator);
                    replacements.Add(replStr);
                    // CurrentPosition is 1-based; subtracting one indexes the XmlNodeList built
                    // later from the same query on the same unchanged document.
                    nodeIndexList.Add(nodeIter.CurrentPosition - 1);
                }

                // Both replacements are computed from the original docStr. When a node matches
                // both patterns, it gets two entries and the later, esri one is written last and
                // wins.
                if (System.Text.RegularExpressions.Regex.IsMatch(docStr, ESRI_RESPPATTERN))
                {
                    System.Text.RegularExpressions.MatchEvaluator esriEvaluator = XsltExtFunctions.EsriMatchEvaluator;
                    string replStr = System.Text.RegularExpressions.Regex.Replace(docStr, ESRI_RESPPATTERN, esriEvaluator);
                    replacements.Add(replStr);
                    nodeIndexList.Add(nodeIter.CurrentPosition - 1);
                }
            
            }

            /// Replace the source
            XmlNodeList textNodeList = xsltResultDoc.SelectNodes(@"//text()");
            for (int i=0; i < nodeIndexList.Count; ++i)
            {
                String nodeRepl = replacements[i];
                // Indices stay aligned only because no text node was added or removed between the
                // two selections.
                XmlText txtNode = textNodeList[nodeIndexList[i]] as XmlText;
                txtNode.Value = nodeRepl;
            }            
        }

        public static String ResourceString(String strId)
        {
            // Null or empty ids resolve to an empty string without any lookup.
            if (String.IsNullOrEmpty(strId))
                return "";


            XmlNode resourcesNode = Utils.ResourceOverrideDoc.SelectSingleNode("XsltResources");
            XmlNodeList resourcesList = resourcesNode.SelectNodes("Resource");
            foreach (XmlNode resource in resourcesList)
            {
                XmlAttributeCollection attribs = resource.Attributes;
                foreach (XmlAttribute a in attribs)
                {
                    // Override attributes are checked before the string table and matched by
                    // exact, case-sensitive name, so an override shadows a string table entry with
                    // the same id.
                    if (String.Equals(a.Name, strId))
                    {
                        return a.Value;
                    }
                }
            }

            /// Check the metadata string table for a match.
            XmlNode stringsNode = Utils.EsriMetadataStringDoc.SelectSingleNode("StringTable");
            XmlNodeList stringList = stringsNode.SelectNodes("String");
            foreach (XmlNode sNode in stringList)
            {
                XmlNode refName = sNode.SelectSingleNode("RefName");
                String refNameStr = refName.InnerText;

                // RefName is compared exactly. The first matching String entry wins.
                if (String.Equals(refNameStr, strId))
                {
                    XmlNode val = sNode.SelectSingleNode("Val");
                    String tString = val.InnerText;

                    /// Check for the "&" character
                    int andIndx = tString.LastIndexOf("&");
                    int ampIndx = tString.LastIndexOf("amp;");
                    if (andIndx > 0 && ampIndx > 0)
                    {
                        if (andIndx == ampIndx + 3)
                        {
                            tString = tString.Remove(andIndx, 4);
                        }
                    }
                    return tString;
                }
            }

            // An id found nowhere becomes an empty string, so the caller's replaced token
            // disappears from the text.
            return "";            
        }

        public static System.Text.RegularExpressions.MatchEvaluator EsriMatchEvaluator
        {
            get { return EsriMatcher; }
        }

        public static string EsriMatcher(System.Text.RegularExpressions.Match m)
        {
            // The whole greedy esri match, possibly covering several tokens on one line.
            string matchString = m.Groups[0].Value;

            int atPos = matchString.LastIndexOf('@');
            int atSemiColonPos = matchString.LastIndexOf(';');
            // For example, in "x@abc;" the '@' sits at 1 and the last ';' at 5, which is 1 + 4.
            // Replace then doubles every '@' in the match, not only the last one.
            if (atPos > 0)
            {
                /// check if the '@' is followed by the ';' to ignore datetime authoring
                if (atSemiColonPos > 0 && (atSemiColonPos == (atPos + 4)))
                {
                    /// 'escape' the '@' or treat it as a double '@'
                    matchString = matchString.Replace("@", "@@");
                }
            }

            /// Check for the "&" character
            int andIndx = matchString.LastIndexOf("&");
            int ampIndx = matchString.LastIndexOf("amp;");
            if (andIndx > 0 && ampIndx > 0)
            {
                if (andIndx == ampIndx + 3)
                {
                    matchString = matchString.Remove(andIndx, 4);
                    if (String.Equals(matchString, "<esri:CreationDate,%T%j%Y;String>"))
                    {
                        if (DateTime.Now.DayOfYear < 100)
                        {
                            matchString = "<esri:CreationDate,#%j%y;String>";                        
                        }
                    }
                }
            }

            // ".*" matches the whole string and then the empty string at its end. Replacer
            // therefore runs twice, and the empty lookup adds nothing, so the result is the
            // resource value for the whole match, or "" when none is found.
            string replStr = System.Text.RegularExpressions.Regex.Replace(matchString, @".*", new System.Text.RegularExpressions.MatchEvaluator(XsltExtFunctions.Replace), System.Text.RegularExpressions.RegexOptions.None);
            return replStr;

        }

        public static System.Text.RegularExpressions.MatchEvaluator MatchEvaluator
        {
            get { return Matcher; }
        }

        public static string Matcher(System.Text.RegularExpressions.Match m)
        {
            string resString = m.Groups[0].Value;   /// this is the match string, presumably

            // Returns the match unchanged, so the RESPATTERN pass leaves text as it was.
            return resString;
        }

        /// <summary>
        /// This matches all resources strings demarcated within angled brackets "<string>"
        /// for localizing XSLT resource y replacing the matched <string> with its resource.
        /// Hence XslResources must contain resources with attributes of matchable pattern form.
        /// For Plurals, by convention, the elements are keyed using pattern "<P:MULTI|ONE:string>"
        ///   note the ":" delimiter is used because the resource string might contain a ',' commas
        /// For Dotted Resources, by convention, the elements are keyed using pattern "<MULTI.ONE.string>"
        /// </summary>
        /// <param name="m">the Match for evaluation from MatchEvaluator</param>
        /// <returns>a localized replacement string for matched element</returns>
        public static System.Text.RegularExpressions.MatchEvaluator Replace
        {
            get { return Replacer; }
        }

        public static string Replacer(System.Text.RegularExpressions.Match m)
        {
            string resString = m.Groups[0].Value;   /// this is the match string, presumably
            // The entire match text is the lookup key.
            resString = XsltExtFunctions.ResourceString(resString);

            return resString;
        }


        #endregion

        #region Private string processing

        /// <summary>
        /// Since "title case" in English is not really title case.  This method
        /// conforms to English title case capitalization rules in which certain words
        /// are not capitalized, otherwise,
        /// words all begin with capital letters, except the 'and', 'of', 'the', 'a', 'an',
        /// 'to', 'in', 'for', 'with' and 'by' words.  Also, URLs, filenames and array indices are not changed
        /// to title case.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        static String TransformString(String inputString)
        {
            // The input is expected to be lowercase already; ToPropCase guarantees this.
            StringBuilder subStrBuilder = new StringBuilder(inputString);
            StringBuilder resultBuilder = new StringBuilder("", inputString.Length);

            /// Create a list to contain the words that are not capitalized.
            ///
            List<String> uncapList = new List<string>(
                new String[]{"and", "of", "the", "a", "an", "to", "in", "for", "with", "by"});

            /// Being iterating through the string builder.
            ///
            int strIndx = 0;
            bool firstWord = true;
            // Only space, newline and tab separate words. A carriage return stays part of the word
            // it touches.
            while (strIndx < subStrBuilder.Length)
            {
                /// If the next character is a space, just copy it and continue.
                ///
                if (String.Equals(subStrBuilder[strIndx].ToString(), " ") ||
                    String.Equals(subStrBuilder[strIndx].ToString(), "\n") ||
                    String.Equals(subStrBuilder[strIndx].ToString(), "\t"))
                {
                    resultBuilder.Insert(resultBuilder.Length, subStrBuilder[strIndx]);
                    ++strIndx;
                    continue;            
                }

                /// If the character at the current string index is a number, just copy this
                /// to the result, otherwise go through the string until a non-number character
                /// is located.  If the current number is preceeded by a pound, dash or forward/backslash,
                /// just copy out until a whitespace, tab or new line is encountered.
                ///
                if (Char.IsNumber(subStrBuilder[strIndx]))
                {
                    /// If preceeded by a '-', '#', or '\', copy until a white space.
                    if (strIndx > 0 &&
                        (String.Equals(subStrBuilder[strIndx - 1].ToString(), "-") ||
                        String.Equals(subStrBuilder[strIndx - 1].ToString(), "#") ||
                        String.Equals(subStrBuilder[strIndx - 1].ToString(), @"\") ||
                        String.Equals(subStrBuilder[strIndx - 1].ToString(), "/")))
                    {
                        // A digit preceded by '-', '#', '\' or '/' starts a token copied unchanged
                        // up to the next separator.
                        while (strIndx < subStrBuilder.Length &&
                            (!String.Equals(subStrBuilder[strIndx].ToString(), " ") &&
                            !String.Equals(subStrBuilder[strIndx].ToString(), "\n") &&
                            !String.Equals(subStrBuilder[strIndx].ToString(), "\t")))
                        {
                            resultBuilder.Insert(resultBuilder.Length, subStrBuilder[strIndx]);
                            ++strIndx;                                   
                        }
                    }
                    /// Insert all numbers until a non-nubmer is encountered.
                    else
                    {
                        // Other digit runs are copied and the loop moves on. Letters right after
                        // them form a new word and get capitalized: "3rd" becomes "3Rd".
                        while (strIndx < subStrBuilder.Length &&
                            Char.IsNumber(subStrBuilder[strIndx]))
                        {
                            resultBuilder.Insert(resultBuilder.Length, subStrBuilder[strIndx]);
                            ++strIndx;
                        }
                    }
                    continue;
                }

                /// Now we have a word, copy it to its own string til the next space.
                ///
                StringBuilder wordBuilder = new StringBuilder();
                // The character here is never a separator, since separators were handled above, so
                // the word has at least one character and wordArr[0] below exists.
                while (strIndx < subStrBuilder.Length &&
                            (!String.Equals(subStrBuilder[strIndx].ToString(), " ") &&
                            !String.Equals(subStrBuilder[strIndx].ToString(), "\n") &&
                            !String.Equals(subStrBuilder[strIndx].ToString(), "\t")))
                {
                    wordBuilder.Insert(wordBuilder.Length, subStrBuilder[strIndx]);
                    ++strIndx;
                }

                /// Create a string from the word builder.  We need to uppercase the
                /// first letter of each word in the list unless the word is an exception
                /// available in the exception list or it is the first word in a sentence.
                ///
                String wordCopy = wordBuilder.ToString();
                // Only exact, whole-word matches stay lowercase, so "of," keeps its comma and
                // becomes "Of,". Only the very first word of the whole string is exempt from the
                // list, and a leading number does not clear that flag: "1 of" becomes "1 Of".
                if (uncapList.Contains(wordCopy) && !firstWord)
                {
                    resultBuilder.Insert(resultBuilder.Length, wordCopy);     
                }
                else
                {
                    if (firstWord)
                        firstWord = false;

                    // Only the first character changes; the rest of the word stays lowercase.
                    char[] wordArr = wordCopy.ToCharArray();
                    wordArr[0] = (Char.ToUpper(wordArr[0]));
                    resultBuilder.Insert(resultBuilder.Length, wordArr);
                }
            }

            return resultBuilder.ToString();
        }

        #endregion

    }
}

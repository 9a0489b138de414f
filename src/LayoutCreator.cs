using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace torneTec.HostCoreServer.LayoutEngine
{
	public class LayoutCreator
    {
        private const string EMBEDDED_RESOURCE_PREFIX = "embedded://";
        private const string LAYOUT_FILE_SUFFIX = ".layout";

        /// <summary>
        /// Read once per process, and compared byte by byte in IsTornetecSigned.
        /// </summary>
        private static readonly byte[] tornetecKeyToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

        /// <summary>
        /// Order matters: the Plugins folder is searched before the base directory, so a file of
        /// the same name there takes precedence.
        /// </summary>
        static List<string> lookupDirectories = new List<string> 
																				{
																					Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\Plugins"),
																					AppDomain.CurrentDomain.BaseDirectory
																				};

        private readonly string layoutFile;
        private readonly string treeName;
        private XmlLayout layout = new XmlLayout();
        private List<string> parsedFiles = new List<string>();
        private Stack<string> resourceNameStack = new Stack<string>();

        public LayoutCreator(string layoutFile, string treeName)
        {
            this.layoutFile = layoutFile;
            this.treeName = treeName;
        }

        /// <summary>
        /// Parsing runs before the resolver is built on the same layout instance. The layout and
        /// the parsed-file list are not reset here, so a second call starts from the state left by
        /// the first.
        /// </summary>
        public void ApplyLayout(Dictionary<string, IWorkingElement> data, ILayoutVisitor visitor)
        {
            LayoutParser parser = new LayoutParser(this, layoutFile);
            parser.Parse();

            LayoutResolver resolver = new LayoutResolver(data, layout, visitor);
            resolver.ResolveTree(treeName);
        }

        internal XmlLayout Layout
        {
            get { return layout; }
        }

        internal ICollection<string> ParsedFiles
        {
            get { return parsedFiles; }
        }

        internal Stack<string> ResourceNameStack
        {
            get { return resourceNameStack; }
        }


        internal static Stream GetLayoutStream(string source)
        {
            if (source.StartsWith(EMBEDDED_RESOURCE_PREFIX))
            {
                string assemblyName = source.Substring(EMBEDDED_RESOURCE_PREFIX.Length,
                    source.Length - EMBEDDED_RESOURCE_PREFIX.Length - (source.Length - source.LastIndexOf(":")));
                string resourceName = source.Substring(source.LastIndexOf(":") + 1);
                Assembly assembly = Assembly.Load(assemblyName);
                // If the key token does not match, control falls through to the final return, and
                // the caller gets null instead of an exception.
                if (IsTornetecSigned(assembly))
                    return assembly.GetManifestResourceStream(resourceName);
            }
            else
            {
                return GetLayoutFileStream(source);
            }
            return null;
        }

        /// <summary>
        /// Returns the first match, and the caller owns the open stream. For "Main" it tries
        /// Plugins\Main, then the base directory's Main, and only then Main.layout in each
        /// directory. It returns null if none of these exist.
        /// </summary>
        private static Stream GetLayoutFileStream(string fileName)
        {
            foreach (string directory in lookupDirectories)
            {
                string absoluteFilePath = Path.Combine(directory, fileName);
                if (File.Exists(absoluteFilePath))
                    return File.OpenRead(absoluteFilePath);
            }
            fileName = fileName + LAYOUT_FILE_SUFFIX;
            foreach (string directory in lookupDirectories)
            {
                string absoluteFilePath = Path.Combine(directory, fileName);
                if (File.Exists(absoluteFilePath))
                    return File.OpenRead(absoluteFilePath);
            }
            return null;
        }

        private static bool IsTornetecSigned(Assembly assembly)
        {
            byte[] assemblyToken = assembly.GetName().GetPublicKeyToken();
            // Tokens of different length never match, and tokens of equal length must agree at
            // every byte.
            if (assemblyToken.Length == tornetecKeyToken.Length)
            {
                for (int i = 0; i < assemblyToken.Length; i++)
                    if (assemblyToken[i] != tornetecKeyToken[i])
                        return false;
                return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;
using torneTec.Hcs.DataAccessService;
using torneTec.HostCoreServer.UI_Contracts;

namespace torneTec.HostCoreServer.LayoutEngine
{
    #region XmlLayout

    /* The XmlLayout is used to store a parsed config file. *
     * It is parsed by the LayoutParser.                    */

    /// <summary>
    /// Internal data structure of an xml layout file.
    /// It simply holds all non dependend configurations as defined in the xml file and
    /// also serves as an intermediate layer between the parser() and creator().
    /// </summary>
    internal class XmlLayout
    {
        #region Member Declarations

        /// <summary>
        /// Variable defintions defined on the Dialog level (in the GlobalVariables section).
        /// </summary>
        private IList<VariableDefinitionBase> globalVariables = new List<VariableDefinitionBase>();

        /// <summary>
        /// HelpFile of the layout file.
        /// </summary>
        private ComplexDataModelString helpFileName;

        /// <summary>
        /// Title of the dialog.
        /// </summary>
        private ComplexDataModelString dialogTitle;

        /// <summary>
        /// Category nodes are referenced by this dictionary for postprocessing.
        /// </summary>
        private readonly IDictionary<string, Category> categories = new Dictionary<string, Category>();

        /// <summary>
        /// PropertyGridEntry nodes are referenced by this dictionary for postprocessing.
        /// </summary>
        private readonly IDictionary<string, PropertyGridType> propertyGridTypes =
            new Dictionary<string, PropertyGridType>();

        /// <summary>
        /// InfoBar nodes are referenced by this dictionary for postprocessing.
        /// </summary>
        private readonly IDictionary<string, InfoBar> infoBars =
           new Dictionary<string, InfoBar>();

        /// <summary>
        /// TreeType nodes are referenced by this dictionary for postprocessing.
        /// </summary>
        private readonly IDictionary<string, TreeType> treeTypes = new Dictionary<string, TreeType>();

        /// <summary>
        /// TreeTypeMapping nodes are referenced by this dictionary for postprocessing.
        /// </summary>
        private readonly IDictionary<string, TreeTypeMapping> treeTypeMappings =
            new Dictionary<string, TreeTypeMapping>();


        #endregion

        #region Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlLayout"/> class.
        /// </summary>
        internal XmlLayout()
        {
        }

        /// <summary>
        /// Written by XmlLayoutParser based on GlobalVariables entries.
        /// </summary>
        internal IList<VariableDefinitionBase> GlobalVariables
        {
            // Replaces the whole list. The initializer gives an empty list, so the property is
            // non-null until a caller assigns null.
            get { return globalVariables; }
            set { globalVariables = value; }
        }

        /// <summary>
        /// Written by XmlLayoutParser from DialogStructure node.
        /// </summary>
        internal ComplexDataModelString HelpFileName
        {
            // Null until the parser assigns it; nothing here supplies a default.
            get { return helpFileName; }
            set { helpFileName = value; }
        }

        /// <summary>
        /// Written by XmlLayoutParser from DialogStructure node.
        /// </summary>
        internal ComplexDataModelString DialogTitle
        {
            get { return dialogTitle; }
            set { dialogTitle = value; }
        }

        /// <summary>
        /// Provide access to Category nodes in a dictionary.
        /// </summary>
        internal IDictionary<string, Category> Categories
        {
            // The dictionary instance is readonly and has no setter. Callers fill it in place
            // through this reference. Keys use the default ordinal, case-sensitive string
            // comparer, and Add throws on a duplicate id.
            get { return categories; }
        }

        /// <summary>
        /// Provides access to PropertyGridEntry nodes in a dictionary.
        /// </summary>
        internal IDictionary<string, PropertyGridType> PropertyGridTypes
        {
            get { return propertyGridTypes; }
        }

        /// <summary>
        /// Provides access to InfoBar nodes in a dictionary.
        /// </summary>
        internal IDictionary<string, InfoBar> InfoBars
        {
            get { return infoBars; }
        }

        /// <summary>
        /// Provides access to TreeType nodes in a dictionary.
        /// </summary>
        internal IDictionary<string, TreeType> TreeTypes
        {
            get { return treeTypes; }
        }

        /// <summary>
        /// Provides access to TreeTypeMapping nodes in a dictionary.
        /// </summary>
        internal IDictionary<string, TreeTypeMapping> TreeTypeMappings
        {
            get { return treeTypeMappings; }
        }

        #endregion
    }

    #endregion

    #region VariableDefinitionBase / DataModelValue / DataModelWildcard / CustomAction

    /// <summary>
    /// A variable read from a data model node given by context and path, using the supplied getter.
    /// StringModifier is optional.
    /// </summary>
    internal class DataModelValue : VariableDefinitionBase
    {
        /// <summary>
        /// Null unless a modifier is assigned after construction.
        /// </summary>
        private CustomActionSource stringModifier;

        public DataModelValue(String id, string context, string path, 
            DataModelGetter getter) : base (id, new DataModelSource(context, path), getter)
        {
        }

        public CustomActionSource StringModifier
        {
            get { return stringModifier; }
            set { stringModifier = value; }
        }
    }

    /// <summary>
    /// A variable that matches data model elements by wildcard and element type. The getter passed
    /// to the base is always DataModelGetter.Null.
    /// </summary>
    internal class DataModelWildcard : VariableDefinitionBase
    {
        private readonly string wildcard;

        private DataModelElementType elementType;

        /// <summary>
        /// Only elementType can change after construction; wildcard is fixed.
        /// </summary>
        public DataModelWildcard(String id, String context, string path, 
            DataModelElementType elementType, String wildcard) : 
            base(id, new DataModelSource(context, path), DataModelGetter.Null)
        {
            this.wildcard = wildcard;
            this.elementType = elementType;
        }


        internal string Wildcard
        {
            get { return wildcard; }
        }

        public DataModelElementType ElementType
        {
            get { return elementType; }
            set { elementType = value; }
        }
    }

    /// <summary>
    /// A constant variable. The literal is kept in the path slot of a "SYS" source and read with
    /// SubPath, so SimpleValue("x", "abc") yields source ("SYS", "abc").
    /// </summary>
    internal class SimpleValue : VariableDefinitionBase
    {
        public SimpleValue(string id, string value)
            : base(id, new DataModelSource("SYS", value), DataModelGetter.SubPath)
        {
        }
    }

    #endregion

    #region DataModelSource

    /// <summary>
    /// Represents a data model value.
    /// </summary>
    internal class DataModelSource
    {

        /// <summary>
        /// The context of the ModelSource.
        /// </summary>
        readonly string source;

        /// <summary>
        /// Subpath the ModelSource.
        /// </summary>
        readonly string path;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelSource"/> class.
        /// </summary>
        /// <param name="source">The model source.</param>
        /// <param name="path">The model path.</param>
        public DataModelSource(string source, string path)
        {
            this.source = source;
            this.path = path;
        }

        /// <summary>
        /// Gets the data model source conext.
        /// </summary>
        /// <value>The data model source conext .</value>
        internal string Source
        {
            get { return source; }
        }

        /// <summary>
        /// Gets the data model subpath.
        /// </summary>
        /// <value>The data model subpath.</value>
        internal string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged. A "/" separator is inserted only
        /// when both parts are non-empty. Path "a/b" with "c" gives "a/b/c", "" with "c" gives "c",
        /// and "a" with "" gives "a".
        /// </summary>
        public DataModelSource GetSubSource(string subPath)
        {
            string finalPath = Path;

            // If container path given, append subPath.
            if (finalPath != String.Empty && subPath != String.Empty)
            {
                finalPath += "/";
            }
            finalPath += subPath;

            // The source context is carried over unchanged; only the path grows.
            return new DataModelSource(Source, finalPath);
        }

        public override string ToString()
        {
            return "(Source = " + Source + " , path = " + Path + ")";
        }
    }

    #endregion

    #region ModelReference

    /// <summary>
    /// Represents a data model reference.
    /// </summary>
    internal class ModelReference
    {
        /// <summary>
        /// The name of the reference.
        /// </summary>
        readonly string referenceName;

        /// <summary>
        /// the model source the reference points to.
        /// </summary>
        readonly DataModelSource modelSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelReference"/> class.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        /// <param name="modelSource">The model source.</param>
        public ModelReference(string referenceName, DataModelSource modelSource)
        {
            this.referenceName = referenceName;
            this.modelSource = modelSource;
        }

        /// <summary>
        /// Gets the name of the reference.
        /// </summary>
        /// <value>The name of the reference.</value>
        public string ReferenceName
        {
            get { return referenceName; }
        }

        /// <summary>
        /// Gets the model source the reference points to.
        /// </summary>
        /// <value>The model source.</value>
        public DataModelSource ModelSource
        {
            get { return modelSource; }
        }
    }

    #endregion

    #region CustomAction

    /// <summary>
    /// Identifies a custom action by id, with an optional action type.
    /// </summary>
    internal class CustomActionSource
    {
        private string id;

        private string actionType;


        public CustomActionSource(string id)
        {
            this.id = id;
            // The one-argument form sets Type to String.Empty, not null.
            this.actionType = String.Empty;
        }

        public CustomActionSource(string id, string actionType)
        {
            this.id = id;
            this.actionType = actionType;
        }

        internal string Id
        {
            get { return id; }
        }

        public string Type
        {
            get { return actionType; }
        }
    }

    #endregion

}

/*
 * Reads a dialog layout XML file with a forward-only reader and fills the XmlLayout held by a
 * LayoutCreator with global variables, categories, info bars, property grid types, tree types and
 * tree type mappings. Parse walks the root's children in a fixed order and hands each section's
 * subtree to its own method. Those methods hand nested elements to smaller parse methods, each
 * time by calling ReadSubtree and then Skip on the parent reader. An Include starts a new parser
 * on the same creator, so every file of a dialog feeds one layout, and the creator's
 * ResourceNameStack carries the active resource name down into included files and nested elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.HostCoreServer.UI_Contracts;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.Hcs.DataAccessService;
using System.Xml.Schema;

namespace torneTec.HostCoreServer.LayoutEngine
{

    #region Layout Parser
    /* Layout Parser used to parse a config xml file. *
     * The information is stored in a XmlLayout.      */

    internal class LayoutParser
    {
        private const string XML_SCHEMA = "PGDialogStructure.xsd";

        /// <summary>
        /// Created on first use by GetReaderSettings and then shared by every parser instance,
        /// including those started for included files.
        /// </summary>
        private static XmlReaderSettings readerSettings;

        /// <summary>
        /// The creator is shared with every parser started for an include, and layout is its
        /// Layout, so all files write into the same dictionaries and lists.
        /// </summary>
        private readonly LayoutCreator layoutCreator;
        private readonly XmlLayout layout;

        /// <summary>
        /// The config file.
        /// </summary>
        readonly string source;

        /// <summary>
        /// Records source in ParsedFiles at construction, before Parse runs, so an Include that
        /// points back to this file, directly or through other files, is skipped by ParseIncludes
        /// instead of recursing without end.
        /// </summary>
        internal LayoutParser(LayoutCreator layoutCreator, string source)
        {
            this.layoutCreator = layoutCreator;
            layout = layoutCreator.Layout;
            this.source = source;
            this.layoutCreator.ParsedFiles.Add(source);
        }

        /// <summary>
        /// Builds the settings once. CloseInput makes disposing the XmlReader also close the layout
        /// stream. Comments, processing instructions and whitespace are dropped so that each Read
        /// lands on an element or text node and name checks such as the one for Settings see the
        /// next element directly.
        /// </summary>
        private static XmlReaderSettings GetReaderSettings()
        {
            if (readerSettings == null)
            {
                readerSettings = new XmlReaderSettings();
                readerSettings.CloseInput = true;
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreProcessingInstructions = true;
                readerSettings.IgnoreWhitespace = true;
            }
            return readerSettings;
        }

        /// <summary>
        /// Each section is tested once, in a fixed order, and the reader only moves forward.
        /// Sections must therefore come as Settings, GlobalVariables, Resource, TranslationDomain,
        /// HelpFile, DialogTitle, Includes, Categories, InfoBars, PropertyGridTypes, TreeTypes,
        /// TreeTypeMappings. A section out of this order is not read, and neither is anything after
        /// it that the remaining checks do not expect.
        /// </summary>
        internal void Parse()
        {
            using (Stream layoutStream = LayoutCreator.GetLayoutStream(source))
            {

                // A null stream from GetLayoutStream means the source could not be opened; it is
                // reported as an InvalidLayoutException naming the source.
                if (layoutStream == null)
                {
                    throw new InvalidLayoutException("Unable to load layout: " + source);
                }

                using (XmlReader reader = XmlReader.Create(layoutStream, GetReaderSettings()))
                {
                    #region Root Node

                    // MoveToContent skips the XML declaration to the root element, and Read then
                    // steps to the root's first child, where the section checks start.
                    reader.MoveToContent();
                    reader.Read(); // Start of DialogStructure
                    // The resource name is inherited from the including file through the top of
                    // the stack, or is an empty string for the top-level file. A Resource element
                    // below replaces it for this file only.
                    string resourceName = string.Empty;
                    if (layoutCreator.ResourceNameStack.Count > 0)
                    {
                        resourceName = layoutCreator.ResourceNameStack.Peek();
                    }

                    // Skip settings element if present.
                    if (reader.Name == "Settings")
                    {
                        reader.Skip();
                    }

                    if (reader.Name == "GlobalVariables")
                    {
                        // Each new variable is compared with every one collected so far, including
                        // those from files parsed earlier and those just added from this same
                        // list. For IDs "a", "b", "a" the third throws.
                        IList<VariableDefinitionBase> globalVariables = ParseVariables(reader.ReadSubtree());
                        foreach (VariableDefinitionBase globalVariable in globalVariables)
                        {
                            foreach (VariableDefinitionBase varDef in layout.GlobalVariables)
                            {
                                if (varDef.Id == globalVariable.Id)
                                {
                                    throw new InvalidLayoutException("Global variable with ID '" + globalVariable.Id + "' already defined.");
                                }
                            }
                            layout.GlobalVariables.Add(globalVariable);
                        }
                        // After the subtree reader has consumed the element, Skip moves this
                        // reader past the whole element to its next sibling; every section below
                        // uses the same pairing.
                        reader.Skip();
                    }

                    if (reader.Name == "Resource")
                    {
                        // ReadElementString returns the text and already moves past the element,
                        // so no Skip follows.
                        resourceName = reader.ReadElementString().Trim();
                    }
                    // Pushed before HelpFile, DialogTitle and the sections, because their parse
                    // methods read the active resource name with Peek. The matching Pop is at the
                    // end of Parse.
                    layoutCreator.ResourceNameStack.Push(resourceName);

                    // On top level no TranslationDomain element possible.
                    if (reader.Name == "TranslationDomain")
                    {
                        reader.ReadElementString(); // Ignore.
                    }

                    if (reader.Name == "HelpFile")
                    {
                        // The one-argument overload takes the resource name that was just pushed.
                        layout.HelpFileName = ParseComplexDataModelString(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "DialogTitle")
                    {
                        layout.DialogTitle = ParseComplexDataModelString(reader.ReadSubtree());
                        reader.Skip();
                    }

                    // Parse includes before all nodes.
                    if (reader.Name == "Includes")
                    {
                        // Included files are parsed completely, recursively, before this file's
                        // categories and types. Their entries are therefore already in the shared
                        // dictionaries, and an id defined both there and here makes the later Add
                        // throw ArgumentException.
                        ParseIncludes(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "Categories")
                    {
                        ParseCategories(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "InfoBars")
                    {
                        ParseInfoBars(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "PropertyGridTypes")
                    {
                        ParsePropertyGridTypes(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "TreeTypes")
                    {
                        ParseTreeTypes(reader.ReadSubtree());
                        reader.Skip();
                    }

                    // TreeTypeMappings must be parsed after TreeTypes is parsed.
                    if (reader.Name == "TreeTypeMappings")
                    {
                        ParseTreeTypeMappings(reader.ReadSubtree());
                        reader.Skip();
                    }

                    #endregion

                    // Restores the including file's resource name, so Includes processed after
                    // this one do not inherit this file's Resource.
                    layoutCreator.ResourceNameStack.Pop();
                }
            }
        }

        #region Includes

        /// <summary>
        /// Walks every node of the Includes subtree and acts only on Include start tags, so end
        /// tags and other elements are passed over. A config value already in ParsedFiles is
        /// skipped. Otherwise a new parser on the same creator parses that file in full before the
        /// loop continues.
        /// </summary>
        private void ParseIncludes(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.Name != "Include" || !reader.IsStartElement())
                {
                    continue;
                }

                var include = reader.GetAttribute("config");

                if (layoutCreator.ParsedFiles.Contains(include))
                {
                    continue;
                }

                var includeParser = new LayoutParser(layoutCreator, include);
                includeParser.Parse();
            }
        }

        #endregion

        #region Categories

        /// <summary>
        /// ReadToDescendant moves to the first Category, and after each one Skip moves to the next
        /// sibling. The loop ends when the reader reaches a node with another name, such as the
        /// closing Categories tag.
        /// </summary>
        private void ParseCategories(XmlReader reader)
        {
            reader.ReadToDescendant("Category");
            while (reader.Name == "Category")
            {
                ParseCategory(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// Children are optional but must follow the order Variables, Resource, Label, Icon,
        /// Description, HelpId. A Resource child applies only to this category's strings and is not
        /// pushed on the stack. merge and expand must be exact member names of MergeType and
        /// ExpandedMode, since Enum.Parse throws ArgumentException for any other text.
        /// </summary>
        private void ParseCategory(XmlReader reader)
        {
            reader.Read(); // Start of Category
            Category category = new Category(reader.GetAttribute("id"));
            if (reader.GetAttribute("merge") != null)
            {
                category.Merge = (MergeType)Enum.Parse(typeof(MergeType), reader.GetAttribute("merge"));
            }
            if (reader.GetAttribute("expand") != null)
            {
                category.Expand = (ExpandedMode)Enum.Parse(typeof(ExpandedMode), reader.GetAttribute("expand"));
            }
            reader.Read(); // First sub element of Category
            string resourceName = layoutCreator.ResourceNameStack.Peek();

            if (reader.Name == "Variables")
            {
                category.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "Resource")
            {
                resourceName = reader.ReadElementString().Trim();
            }

            if (reader.Name == "Label")
            {
                category.Label = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "Icon")
            {
                category.Icon = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "Description")
            {
                category.Description = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "HelpId")
            {
                category.HelpId = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            // Keyed by the id attribute. A second category with the same id, from this file or any
            // file parsed on the same creator, makes Dictionary.Add throw ArgumentException.
            layout.Categories.Add(category.Id, category);
        }

        #endregion

        #region InfoBars

        /// <summary>
        /// Same sibling loop as ParseCategories, with one InfoBar per iteration.
        /// </summary>
        private void ParseInfoBars(XmlReader reader)
        {
            reader.ReadToDescendant("InfoBar");
            while (reader.Name == "InfoBar")
            {
                ParseInfoBar(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// The first child after the InfoBar start tag is taken as the entry container whatever its
        /// name, and its subtree is scanned for InfoBarEntry elements.
        /// </summary>
        private void ParseInfoBar(XmlReader reader)
        {
            reader.Read(); // Start of InfoBar
            InfoBar infoBar = new InfoBar(reader.GetAttribute("id"));

            reader.Read(); // First sub element of InfoBar

            infoBar.InfoBarEntries = ParseInfoBarEntries(reader.ReadSubtree());
            reader.Skip();

            // A duplicate info bar id throws ArgumentException from Dictionary.Add.
            layout.InfoBars.Add(infoBar.Id, infoBar);
        }

        /// <summary>
        /// Returns an empty list when the container holds no InfoBarEntry, because the loop
        /// condition fails at once.
        /// </summary>
        private IList<InfoBarEntry> ParseInfoBarEntries(XmlReader reader)
        {
            IList<InfoBarEntry> infoBarEntries = new List<InfoBarEntry>();

            reader.ReadToDescendant("InfoBarEntry");
            while (reader.Name == "InfoBarEntry")
            {
                infoBarEntries.Add(ParseInfoBarEntry(reader.ReadSubtree()));
                reader.Skip();
            }
            return infoBarEntries;
        }

        /// <summary>
        /// Expects Label first and the value as the next sibling. After the Label subtree is read,
        /// Skip lands on the following element, which is parsed as the value whatever its name.
        /// Both strings use the resource name on top of the stack.
        /// </summary>
        private InfoBarEntry ParseInfoBarEntry(XmlReader reader)
        {
            InfoBarEntry infoBarEntry = new InfoBarEntry();

            reader.ReadToDescendant("Label");
            infoBarEntry.Label = ParseComplexDataModelString(reader.ReadSubtree());
            reader.Skip();

            infoBarEntry.Value = ParseComplexDataModelString(reader.ReadSubtree());
            reader.Skip();

            return infoBarEntry;
        }


        #endregion

        #region PropertyGridTypes

        /// <summary>
        /// Same sibling loop as ParseCategories, with one PropertyGridType per iteration.
        /// </summary>
        private void ParsePropertyGridTypes(XmlReader reader)
        {
            reader.ReadToDescendant("PropertyGridType");
            while (reader.Name == "PropertyGridType")
            {
                ParsePropertyGridType(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// Children are optional in the order Variables, CategoryRef, PropertyGridEntries.
        /// CategoryRef contributes only its category attribute, stored as a name without looking
        /// the category up.
        /// </summary>
        private void ParsePropertyGridType(XmlReader reader)
        {
            reader.Read(); // Start of PropertyGridType
            PropertyGridType propertyGridType = new PropertyGridType(reader.GetAttribute("id"));
            
            reader.Read(); // First sub element of PropertyGridType

            if (reader.Name == "Variables")
            {
                propertyGridType.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "CategoryRef")
            {
                propertyGridType.Category = reader.GetAttribute("category");
                reader.Skip();
            }

            if (reader.Name == "PropertyGridEntries")
            {
                propertyGridType.Entries = ParsePropertyGridEntries(reader.ReadSubtree());
                reader.Skip();
            }

            // A duplicate id throws ArgumentException from Dictionary.Add.
            layout.PropertyGridTypes.Add(propertyGridType.Id, propertyGridType);
        }

        /// <summary>
        /// Two Reads step past the PropertyGridEntries start tag to its first child. The four
        /// accepted names may be mixed in any order, and IsStartElement keeps an end tag with one
        /// of these names from being parsed. Property and GroupedProperty both go through
        /// ParseProperty and produce the same kind of entry. The loop ends at the first other name,
        /// normally the closing PropertyGridEntries tag.
        /// </summary>
        private List<PropertyGridEntryBase> ParsePropertyGridEntries(XmlReader reader)
        {
            reader.Read(); // Start of PropertyGridEntries
            reader.Read(); // First sub element of PropertyGridEntries

            List<PropertyGridEntryBase> entries = new List<PropertyGridEntryBase>();
            while (reader.Name == "PropertyGridTypeRef" || reader.Name == "Property" || 
                reader.Name == "GroupedProperty" || reader.Name == "DataModelMapping")
            {
                if (reader.Name == "PropertyGridTypeRef" && reader.IsStartElement())
                {
                    entries.Add(ParsePropertyGridTypeRef(reader.ReadSubtree()));
                }
                else if ((reader.Name == "Property" || reader.Name == "GroupedProperty") && reader.IsStartElement())
                {
                    entries.Add(ParseProperty(reader.ReadSubtree()));
                }
                else if (reader.Name == "DataModelMapping" && reader.IsStartElement())
                {
                    entries.Add(ParseDataModelMapping(reader.ReadSubtree()));
                }
                reader.Skip();
            }

            return entries;
        }

        /// <summary>
        /// Keeps the referenced type id from the propertyGridType attribute as text, without
        /// checking it against PropertyGridTypes, together with an optional Variables list.
        /// </summary>
        private static PropertyGridTypeRef ParsePropertyGridTypeRef(XmlReader reader)
        {
            reader.Read(); // Start of PropertyGridTypeRef
            PropertyGridTypeRef propertyGridTypeRef = new PropertyGridTypeRef(
                reader.GetAttribute("propertyGridType"));

            reader.Read(); // First sub element of PropertyGridTypeRef

            if (reader.Name == "Variables")
            {
                propertyGridTypeRef.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            return propertyGridTypeRef;
        }

        /// <summary>
        /// The context and path attributes give the data model location. Children are optional in
        /// the order Variables, DisplayRules, Value, InfoBarRef, HelpId, and InfoBarRef contributes
        /// only the id from its infoBar attribute.
        /// </summary>
        private SimpleProperty ParseProperty(XmlReader reader)
        {
            reader.Read(); // Start of Property
            SimpleProperty property = new SimpleProperty(
                reader.GetAttribute("context"), reader.GetAttribute("path"));

            reader.Read(); // First sub element of Property

            if (reader.Name == "Variables")
            {
                property.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "DisplayRules")
            {
                property.DisplayRules = ParseDisplayRules(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "Value")
            {
                property.DisplayValue = ParseDisplayValue(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "InfoBarRef")
            {
                property.InfoBarId = reader.GetAttribute("infoBar");
                reader.Skip();
            }

            if (reader.Name == "HelpId")
            {
                property.HelpId = ParseComplexDataModelString(reader.ReadSubtree());
                reader.Skip();
            }

            return property;
        }

        /// <summary>
        /// Same sibling loop as ParseCategories. It returns an empty list when the container holds
        /// no DisplayRule.
        /// </summary>
        private IList<DisplayRule> ParseDisplayRules(XmlReader reader)
        {
            List<DisplayRule> rules = new List<DisplayRule>();
            reader.ReadToDescendant("DisplayRule");
            while (reader.Name == "DisplayRule")
            {
                rules.Add(ParseDisplayRule(reader.ReadSubtree()));
                reader.Skip();
            }

            return rules;
        }

        /// <summary>
        /// The rule is keyed by its displayContext attribute, and the first child chooses the
        /// switch. If ReadOnly is followed by Hide, Hide is assigned last and the value is
        /// replaced, not combined.
        /// </summary>
        private DisplayRule ParseDisplayRule(XmlReader reader)
        {
            reader.Read(); // read displayRule element
            DisplayRule rule = new DisplayRule(reader.GetAttribute("displayContext"));

            reader.Read(); // read displaySwitch

            if (reader.Name == "ReadOnly")
            {
                rule.DislpaySwitches = DisplaySwitches.ReadOnly;
                reader.Skip();
            }


            if (reader.Name == "Hide")
            {
                rule.DislpaySwitches = DisplaySwitches.Hide;
                reader.Skip();
            }

            return rule;
        }



        /// <summary>
        /// UpdateType starts as Never and is replaced only when an update attribute is present,
        /// whose text must be a DisplayValueUpdateType member name. Children are optional in the
        /// order DoubleFormatter, Control.
        /// </summary>
        private static DisplayValue ParseDisplayValue(XmlReader reader)
        {
            reader.Read(); // read displayvalue element

            DisplayValue value = new DisplayValue();
            value.UpdateType = DisplayValueUpdateType.Never;
            if (reader.GetAttribute("update") != null)
            {
                value.UpdateType = (DisplayValueUpdateType)Enum.Parse(
                    typeof(DisplayValueUpdateType), reader.GetAttribute("update"));
            }

            reader.Read(); // first sub element of Value

            if (reader.Name == "DoubleFormatter")
            {
                int digits;
                // TryParse fails on a missing attribute (null) as well as on text such as "two",
                // and either way digits becomes -1. The text "3" gives 3.
                if (!Int32.TryParse(reader.GetAttribute("digits"), out digits))
                {
                    digits = -1;
                }
                string stringNaNVal = reader.GetAttribute("stringNaN");
                value.ValueFormatter = new DoubleValueFormatter(digits, stringNaNVal);
                reader.Skip();
            }

            if (reader.Name == "Control")
            {
                value.Control = ParseControl(reader.ReadSubtree());
                reader.Skip();
            }

            return value;
        }


        /// <summary>
        /// The first Read lands on the Control start tag and the second on its child, whose element
        /// name selects the control. The five plain names and the two range names go through
        /// Enum.Parse, so they must match ControlType members exactly. For UpDownControl and
        /// Trackbar, stepSize is kept as text. A child with any other name leaves control null.
        /// </summary>
        private static Control ParseControl(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            Control control = null;

            if (reader.Name == "ListBox" || reader.Name == "RadioButton" ||reader.Name == "Checkbox" ||
                 reader.Name == "Textbox" || reader.Name == "MultilineTextbox")
            {
                control = new Control((ControlType)Enum.Parse(typeof(ControlType), reader.Name));
            }
            else if (reader.Name == "UpDownControl" || reader.Name == "Trackbar")
            {
                control = new RangeControl((ControlType)Enum.Parse(typeof(ControlType), reader.Name));
                ((RangeControl)control).StepSize = reader.GetAttribute("stepSize");
            }
            else if (reader.Name == "CustomActionButton")
            {
                // The button text comes from the attribute, and the element nested inside
                // CustomActionButton supplies the action through ParseCustomAction.
                CustomActionButtonControl newControl = new CustomActionButtonControl(reader.GetAttribute("buttonText"));
                reader.Read();
                newControl.ActionSource = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
                control = newControl;
            }
            reader.Skip();

            return control;
        }

        /// <summary>
        /// includeRoot is compared case-sensitively with "true" and "1", so "True", "yes" or "0"
        /// all give false. An absent attribute leaves IncludeRoot as the constructor set it.
        /// </summary>
        private static PropertyGridEntryBase ParseDataModelMapping(XmlReader reader)
        {
            reader.Read(); // Start of DataModelMapping
            DataModelMapping mapping = new DataModelMapping(
                reader.GetAttribute("context"), reader.GetAttribute("rootNode"), false);
            if (reader.GetAttribute("includeRoot") != null)
            {
                bool include = false;
                string attributeString = reader.GetAttribute("includeRoot");
                if (attributeString == "true" || attributeString == "1")
                {
                    include = true;
                }
                mapping.IncludeRoot = include;
            }

            return mapping;
        }

        #endregion

        #region TreeTypes

        /// <summary>
        /// Same sibling loop as ParseCategories for TreeType elements. The final Read moves the
        /// subtree reader one node further after the last TreeType.
        /// </summary>
        private void ParseTreeTypes(XmlReader reader)
        {
            reader.ReadToDescendant("TreeType");
            while (reader.Name == "TreeType")
            {
                ParseTreeType(reader.ReadSubtree());
                reader.Skip();
            }

            reader.Read();
        }

        /// <summary>
        /// Only the first child is examined, and it decides the root: a TreeItemType, a TreeTypeRef
        /// or a VirtualRoot. Any other first child leaves Root unset. A duplicate id throws
        /// ArgumentException from Dictionary.Add.
        /// </summary>
        private void ParseTreeType(XmlReader reader)
        {
            reader.Read(); // Start of TreeType
            TreeType treeType = new TreeType(reader.GetAttribute("id"));
            reader.Read(); // First sub element of TreeType

            if (reader.Name == "TreeItemType")
            {
                treeType.Root = ParseTreeItemType(reader.ReadSubtree());
            }
            else if (reader.Name == "TreeTypeRef")
            {
                treeType.Root = ParseTreeTypeRef(reader.ReadSubtree());
            }
            else if (reader.Name == "VirtualRoot")
            {
                treeType.Root = ParseVirtualTreeItem(reader.ReadSubtree());
            }

            layout.TreeTypes.Add(treeType.Id, treeType);
            reader.Skip();
        }

        /// <summary>
        /// Two Reads step to the first child of TreeItemTypes, and TreeItemType and TreeTypeRef
        /// children may be mixed in any order. This method and ParseTreeItemType call each other,
        /// so item types nest to any depth.
        /// </summary>
        private IList<TreeEntryBase> ParseTreeItemTypes(XmlReader reader)
        {
            reader.Read(); // Start of TreeItemTypes
            reader.Read(); // First sub element of TreeItemTypes

            List<TreeEntryBase> treeItemTypes = new List<TreeEntryBase>();
            while (reader.Name == "TreeItemType" || reader.Name == "TreeTypeRef")
            {
                if (reader.Name == "TreeItemType")
                {
                    treeItemTypes.Add(ParseTreeItemType(reader.ReadSubtree()));
                }
                else if (reader.Name == "TreeTypeRef")
                {
                    treeItemTypes.Add(ParseTreeTypeRef(reader.ReadSubtree()));
                }
                reader.Skip();
            }
            return treeItemTypes;
        }

        /// <summary>
        /// expand defaults to ExpandedMode.Always, and preSelectId is passed through as text.
        /// Children are optional but must follow the order Variables, Resource, Label, Icon,
        /// Description, HelpId, ContextMenu, TreeItemTypes.
        /// </summary>
        private TreeItemType ParseTreeItemType(XmlReader reader)
        {
            reader.Read(); // Start of TreeItemType

            TreeItemType treeItemType = new TreeItemType(reader.GetAttribute("id"), ExpandedMode.Always,
                reader.GetAttribute("preSelectId"));

            if (reader.GetAttribute("expand") != null)
            {
                treeItemType.Expand = (ExpandedMode)Enum.Parse(typeof(ExpandedMode), reader.GetAttribute("expand"));
            }
            reader.Read(); // First sub element of TreeItemType

            if (reader.Name == "Variables")
            {
                treeItemType.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            // The chosen name is stored on the item and passed to its label, icon, description,
            // help id and context menu, so all of the item's strings share it unless one has its
            // own Resource.
            string resourceName = layoutCreator.ResourceNameStack.Peek();
            if (reader.Name == "Resource")
            {
                resourceName = reader.ReadElementString().Trim();
            }
            treeItemType.Resource = resourceName;

            if (reader.Name == "Label")
            {
                treeItemType.Label = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "Icon")
            {
                treeItemType.Icon = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "Description")
            {
                treeItemType.Description = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            if (reader.Name == "HelpId")
            {
                treeItemType.HelpId = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }

            // parse ContextMenu
            if (reader.Name == "ContextMenu")
            {
                treeItemType.ContextMenu = ParseContextMenu(reader.ReadSubtree(), resourceName);
                reader.Skip();
            }


            if (reader.Name == "TreeItemTypes")
            {
                treeItemType.SubTreeItemTypes = ParseTreeItemTypes(reader.ReadSubtree());
                reader.Skip();
            }
            return treeItemType;
        }

        /// <summary>
        /// Returns an empty list unless the first child is ContextMenuEntries. Inside each
        /// ContextMenuEntry the children are read strictly by position, without checking their
        /// names: first the label, then the action, then the element whose context and path
        /// attributes give the sender.
        /// </summary>
        private static List<ContextMenuEntry> ParseContextMenu(XmlReader reader, string resourceName)
        {
            reader.Read(); //start of ContextMenu
            List<ContextMenuEntry> entries = new List<ContextMenuEntry>();

            reader.Read(); // first sub element of ContextMenu

            if (reader.Name == "ContextMenuEntries")
            {
                reader.Read();      //first ContextMenuEntry
                while (reader.Name == "ContextMenuEntry")
                {
                    reader.Read();      //first Sub Element of ContextMenuEntry
                    ContextMenuEntry entry = new ContextMenuEntry();

                    entry.Label = ParseComplexDataModelString(reader.ReadSubtree(), resourceName);
                    reader.Skip();

                    entry.ActionSource = ParseCustomAction(reader.ReadSubtree());
                    reader.Skip();

                    entry.Sender = new DataModelSource(reader.GetAttribute("context"), reader.GetAttribute("path"));
                    reader.Skip();

                    entries.Add(entry);

                    // Moves on from the finished entry, and the loop condition then tests whether
                    // the next node is another ContextMenuEntry.
                    reader.Skip();
                }
                reader.Skip();
            }

            return entries;

        }

        /// <summary>
        /// Keeps the referenced tree type id from the treeType attribute as text, together with an
        /// optional Variables list.
        /// </summary>
        private static TreeTypeRef ParseTreeTypeRef(XmlReader reader)
        {
            reader.Read(); // Start of TreeTypeRef
            TreeTypeRef treeTypeRef = new TreeTypeRef(reader.GetAttribute("treeType"));

            reader.Read(); // First sub element of TreeTypeRef
            if (reader.Name == "Variables")
            {
                treeTypeRef.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            return treeTypeRef;
        }

        /// <summary>
        /// A VirtualRoot has no id or strings of its own. It becomes a TreeItemType with an empty
        /// id, built by the two-argument constructor, and its children come from an optional
        /// TreeItemTypes element.
        /// </summary>
        private TreeItemType ParseVirtualTreeItem(XmlReader reader)
        {
            reader.Read(); // start of VirtualRoot
            TreeItemType virtualItem = new TreeItemType(String.Empty, true);

            reader.Read(); // first sub element of VirtualRoot

            if (reader.Name == "TreeItemTypes")
            {
                virtualItem.SubTreeItemTypes = ParseTreeItemTypes(reader.ReadSubtree());
                reader.Skip();
            }

            return virtualItem;
        }

        #endregion

        #region TreeTypeMappings

        /// <summary>
        /// Same sibling loop as ParseTreeTypes, with one TreeTypeMapping per iteration.
        /// </summary>
        private void ParseTreeTypeMappings(XmlReader reader)
        {
            reader.ReadToDescendant("TreeTypeMapping");
            while (reader.Name == "TreeTypeMapping")
            {
                ParseTreeTypeMapping(reader.ReadSubtree());
                reader.Skip();
            }

            reader.Read();
        }

        /// <summary>
        /// The id and the treeType name are stored as text, and the ItemTypeMappings child is
        /// optional. A duplicate id throws ArgumentException from Dictionary.Add.
        /// </summary>
        private void ParseTreeTypeMapping(XmlReader reader)
        {
            reader.Read(); // Start of TreeTypeMapping
            TreeTypeMapping treeTypeMapping = new TreeTypeMapping(reader.GetAttribute("id"),
                reader.GetAttribute("treeType"));
            reader.Read(); // First sub element of TreeTypeMapping

            if (reader.Name == "ItemTypeMappings")
            {
                treeTypeMapping.ItemTypeMappings = ParseItemTypeMappings(reader.ReadSubtree());
                reader.Skip();
            }

            layout.TreeTypeMappings.Add(treeTypeMapping.Id, treeTypeMapping);
        }

        /// <summary>
        /// Keyed by the itemType attribute, so two mappings for the same item type make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<String, ItemTypeMapping> ParseItemTypeMappings(XmlReader reader)
        {
            reader.ReadToDescendant("ItemTypeMapping");
            Dictionary<string, ItemTypeMapping> elements = 
                new Dictionary<string, ItemTypeMapping>();
            while (reader.Name == "ItemTypeMapping")
            {
                ItemTypeMapping itemTypeMapping = ParseItemTypeMapping(reader.ReadSubtree());
                elements.Add(itemTypeMapping.ItemType, itemTypeMapping);

                reader.Skip();
                // The loop condition tests only the name. Without this step, landing on an
                // ItemTypeMapping end tag would parse that tag as another mapping.
                if (reader.Name == "ItemTypeMapping" && !reader.IsStartElement())
                {
                    reader.Read();
                }
            }
            return elements;
        }

        /// <summary>
        /// Only the itemType and propertyGridType attributes of the start tag are read; any content
        /// is left for the caller's Skip.
        /// </summary>
        private static ItemTypeMapping ParseItemTypeMapping(XmlReader reader)
        {
            reader.Read(); // Start of ItemTypeMapping
            ItemTypeMapping itemTypeMapping = new ItemTypeMapping(
                reader.GetAttribute("itemType"), reader.GetAttribute("propertyGridType"));
            return itemTypeMapping;
        }

        #endregion

        // Parse methods for DataModels.

        #region Complex DataModelString

        private ComplexDataModelString ParseComplexDataModelString(XmlReader reader)
        {
            // Uses the name on top of the stack, which is the one active for the current file.
            // Callers inside categories and tree items pass their own name instead.
            return ParseComplexDataModelString(reader, layoutCreator.ResourceNameStack.Peek());
        }

        /// <summary>
        /// baseString comes from the start tag. Children are optional in the order Variables,
        /// Resource, UpdateDependencies, and a Resource child overrides resourceName for this
        /// string alone. Inside a category with Resource "R1", a Label without Resource gets "R1",
        /// while a Label with its own Resource "R2" gets "R2".
        /// </summary>
        private static ComplexDataModelString ParseComplexDataModelString(XmlReader reader, 
            string resourceName)
        {
            reader.Read(); // start of e.g. DialogTitle
            ComplexDataModelString dataModelString = new ComplexDataModelString(
                reader.GetAttribute("baseString"));

            reader.Read(); // first sub element of e.g. DialogTitle
            if (reader.Name == "Variables")
            {
                dataModelString.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }

            if (reader.Name == "Resource")
            {
                dataModelString.Resource = reader.ReadElementString().Trim();
            }
            else
            {
                dataModelString.Resource = resourceName;
            }

            if (reader.Name == "UpdateDependencies")
            {
                dataModelString.UpdateDependencies = ParseDataModelReferences(reader.ReadSubtree());
                reader.Skip();
            }

            return dataModelString;
        }

        #endregion

        #region Data Model DataModelReferences

        /// <summary>
        /// Two Reads step to the first child, and the three variable kinds may be mixed while
        /// keeping document order. The loop stops at the first other name, so an empty container
        /// yields an empty list.
        /// </summary>
        private static IList<VariableDefinitionBase> ParseVariables(XmlReader reader)
        {
            reader.Read(); // start of e.g. Variables
            reader.Read(); // first sub element of e.g. Variables

            IList<VariableDefinitionBase> variableDefinitions = new List<VariableDefinitionBase>();
            while (reader.Name == "DataModelValue" || reader.Name == "DataModelWildcard" || 
                reader.Name == "SimpleValue")
            {
                if (reader.Name == "DataModelValue")
                {
                    variableDefinitions.Add(ParseDataModelValue(reader.ReadSubtree()));
                }
                else if (reader.Name == "DataModelWildcard")
                {
                    variableDefinitions.Add(ParseDataModelWildcard(reader.ReadSubtree()));
                }
                else if (reader.Name == "SimpleValue")
                {
                    variableDefinitions.Add(ParseSimpleValue(reader.ReadSubtree()));
                }
                reader.Skip();
            }

            return variableDefinitions;
        }

        /// <summary>
        /// Parses a list of data model references (DataModelElement entries) from a xml stream.
        /// The reader is positioned on the element containing the references
        /// (e.g. UpdateDependencies).
        /// </summary>
        /// <param name="reader">The XmlReader to read the data from.</param>
        private static IList<DataModelSource> ParseDataModelReferences(XmlReader reader)
        {
            reader.ReadToDescendant("DataModelElement");
            IList<DataModelSource> references = new List<DataModelSource>();
            while (reader.Name == "DataModelElement")
            {

                DataModelSource reference = new DataModelSource(reader.GetAttribute("context"),
                    reader.GetAttribute("path"));

                references.Add(reference);
                // Each DataModelElement contributes only its context and path attributes, and Skip
                // moves to the next sibling.
                reader.Skip();
            }

            return references;
        }

        /// <summary>
        /// elementType defaults to DataModelElementType.All, and an elementType attribute must be
        /// an exact member name or Enum.Parse throws.
        /// </summary>
        private static DataModelWildcard ParseDataModelWildcard(XmlReader reader)
        {
            reader.Read(); // start of DataModelWildcard

            DataModelWildcard wildcard = new DataModelWildcard(reader.GetAttribute("id"), 
                reader.GetAttribute("context"), reader.GetAttribute("path"), DataModelElementType.All,
                reader.GetAttribute("wildcard"));
            
            if (reader.GetAttribute("elementType") != null)
            {
                wildcard.ElementType = (DataModelElementType)Enum.Parse(typeof(DataModelElementType),
                    reader.GetAttribute("elementType"));
            }

            return wildcard;
        }

        /// <summary>
        /// getter defaults to DataModelGetter.Value. Only a CustomStringModifier first child is
        /// read, through ParseCustomAction, and any other child is ignored.
        /// </summary>
        private static DataModelValue ParseDataModelValue(XmlReader reader)
        {
            reader.Read(); // Start of DataModelValue

            DataModelValue variable = new DataModelValue(reader.GetAttribute("id"),
                reader.GetAttribute("context"), reader.GetAttribute("path"), DataModelGetter.Value);

            if (reader.GetAttribute("getter") != null)
            {
                variable.Getter = (DataModelGetter)Enum.Parse(typeof(DataModelGetter), reader.GetAttribute("getter"));
            }

            reader.Read(); // First sub element of DataModelValue
            if (reader.Name == "CustomStringModifier")
            {
                variable.StringModifier = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
            }

            return variable;
        }

        /// <summary>
        /// Only the id and value attributes of the start tag are read.
        /// </summary>
        private static SimpleValue ParseSimpleValue(XmlReader reader)
        {
            reader.Read(); // start of SimpleValue
            SimpleValue simpleValue = new SimpleValue(reader.GetAttribute("id"), 
                reader.GetAttribute("value"));

            return simpleValue;
        }

        /// <summary>
        /// The element name selects the constructor. A CustomAction element gives an action with an
        /// empty Type, and any other element takes its Type from the type attribute.
        /// </summary>
        private static CustomActionSource ParseCustomAction(XmlReader reader)
        {
            CustomActionSource customAction = null;

            reader.Read(); // Start of CustomAction
            if (reader.Name == "CustomAction")
            {
                customAction = new CustomActionSource(reader.GetAttribute("id"));
            }
            else
            {
                customAction = new CustomActionSource(reader.GetAttribute("id"), reader.GetAttribute("type"));
            }

            return customAction;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Has the ValidationEventHandler signature and turns every validation message, whatever
        /// its severity, into an InvalidLayoutException.
        /// </summary>
        private static void ValidationFailedEventHandler(object sender, ValidationEventArgs e)
        {
            throw new InvalidLayoutException(e.Message);
        }

        #endregion

    }

    #endregion

}

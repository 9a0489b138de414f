using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// The LayoutResolver resolves the ValueOf-Address-Expressions of the Layout-XML-File
    /// and calls the visitor-interface to build the Tree and PropertyGrid Objects.
    /// </summary>
    internal class LayoutResolver
    {
        private XmlLayout layout;

        private Dictionary<string, IWorkingElement> data = new Dictionary<string, IWorkingElement>();

        private ILayoutVisitor visitor;

        /// <summary>
        /// This is the insertion cursor for new definitions. Every method that moves it down
        /// restores it before returning, so callers find it where they left it.
        /// </summary>
        private ElementDefinition currentElement;
        VariableManager variableManager;

        internal LayoutResolver(Dictionary<string, IWorkingElement> data, XmlLayout layout, ILayoutVisitor visitor)
        {
            this.data = data;
            this.layout = layout;
            this.visitor = visitor;
            variableManager = new VariableManager(this);
        }

        internal IDictionary<string, IWorkingElement> Data
        {
            get { return data; }
        }

        /// <summary>
        /// This function creates the ElementDefinitions (abstract element-data)
        /// from the layout file with help of the functions below.
        /// </summary>
        /// <param name="treeName">Identifier of the tree to resolve.</param>
        internal void ResolveTree(string treeName)
        {
            // The global variables form the outermost context, so every lookup during the tree
            // walk can fall back to them.
            variableManager.PushContext(this.layout.GlobalVariables);

            // Get starting tree type
            TreeTypeMapping rootTreeTypemapping;
            if (!this.layout.TreeTypeMappings.TryGetValue(treeName, out rootTreeTypemapping))
            {
                throw new InvalidLayoutException("Root tree type mapping not found!");
            }

            TreeType treeType;
            if (!this.layout.TreeTypes.TryGetValue(rootTreeTypemapping.TreeType, out treeType))
            {
                throw new InvalidLayoutException("Root tree type not found!");
            }

            //create the tree
            ResolveTreeType(treeType, rootTreeTypemapping);

            variableManager.Pop();
        }

        /// <summary>
        /// Resolves a tree type. A tree type can consist of
        /// tree items (<see cref="TreeItemType"/>) which are the nodes of a tree,
        /// and tree type references (<see cref="TreeTypeRef"/>) which are subtrees.
        /// </summary>
        /// <param name="treeType"></param>
        private void ResolveTreeType(TreeType treeType, TreeTypeMapping treeTypeMapping)
        {
            TreeItemType treeItemType = treeType.Root as TreeItemType;

            if (treeItemType != null)
            {
                // if the node is virtual
                if (treeItemType.IsVirtual)
                {
                    CreateTreeNodeItems(treeItemType, treeTypeMapping);

                }
                else
                {
                    ItemTypeMapping itemTypeMapping;

                    // This lookup only validates the mapping. Both branches then create the items
                    // the same way.
                    if (!treeTypeMapping.ItemTypeMappings.TryGetValue(treeItemType.Id, out itemTypeMapping))
                    {
                        throw new InvalidLayoutException("Item type mapping for tree item type not found!");
                    }

                    CreateTreeNodeItems(treeItemType, treeTypeMapping);
                }
            }

            TreeTypeRef treeTypeRef = treeType.Root as TreeTypeRef;
            if (treeTypeRef != null)
            {
                TreeType childTreeType;

                if (!this.layout.TreeTypes.TryGetValue(treeTypeRef.Id, out childTreeType))
                {
                    throw new InvalidLayoutException("Referenced tree type not found!");
                }

                // Unlike a reference inside a tree item, there is no Iterate loop here, so the
                // referenced tree type is resolved exactly once with these variables pushed.
                variableManager.PushContext(treeTypeRef.Variables);
                {
                    // get mapping for referenced tree type
                    TreeTypeMapping childTreeTypeMapping = this.GetTreeTypeMappingByTreeType(childTreeType);

                    // create the chidren
                    ResolveTreeType(childTreeType, childTreeTypeMapping);
                }
                
                variableManager.Pop();
            }
        }

        /// <summary>
        /// Creates tree item definitions from a tree item type.
        /// One tree item definition is created for each object found in the data model
        /// that satisfies the attached variable selection.
        /// </summary>
        /// <param name="treeItemType"></param>
        private void CreateTreeNodeItems(TreeItemType treeItemType, TreeTypeMapping treeTypeMapping)
        {
            // Each Iterate step binds the selector to the next matching object. One tree item
            // definition is created per step, and none are created if nothing matches.
            variableManager.PushContext(treeItemType.Variables);

            // iterate over all objects which fit the selector
            while (variableManager.Iterate())
            {
                ResolveTreeItemType(treeItemType, treeTypeMapping);
            }

            variableManager.Pop();
        }

        /// <summary>
        /// Resolves the tree item type. 
        /// The tree tree item can contain a child tree type or 
        /// sub tree items. The sub tree items are the child items of the tree item.
        /// </summary>
        /// <param name="treeItemType"></param>
        private void ResolveTreeItemType(TreeItemType treeItemType, TreeTypeMapping treeTypeMapping)
        {
            //create tree node from mapping and current position in address tree
            TreeItemDefinition treeItemDefinition = CreateTreeItemDefintion(treeItemType);
            //add node to parent node
            if (currentElement != null)
            {
                // The root item has no current element, so it is not attached to anything.
                treeItemDefinition.Parent = currentElement;
                currentElement.SubElements.Add(treeItemDefinition);
            }

            PropertyGridType propertyGridType;

            //go subtree for children
            currentElement = treeItemDefinition;

            //HERE VISITOR PATTERN VISITS THIS NODE
            visitor.VisitTreeItem(treeItemDefinition);

            // visit subnodes
            if (treeItemType.SubTreeItemTypes != null)
            {
                foreach (TreeEntryBase subItem in treeItemType.SubTreeItemTypes)
                {
                    TreeItemType childTreeItemType = subItem as TreeItemType;

                    if (childTreeItemType != null)
                    {
                        ItemTypeMapping itemTypeMapping;

                        // Child item types without a mapping in this tree's mapping are skipped
                        // silently. At the root the same absence throws.
                        if (treeTypeMapping.ItemTypeMappings.TryGetValue(childTreeItemType.Id, out itemTypeMapping))
                        {
                            this.CreateTreeNodeItems(childTreeItemType, treeTypeMapping);
                        }
                    }
                    else
                    {
                        TreeTypeRef treeTypeRef = subItem as TreeTypeRef;

                        if (treeTypeRef != null)
                        {
                            TreeType referenceTreeType;

                            if (!this.layout.TreeTypes.TryGetValue(treeTypeRef.Id, out referenceTreeType))
                            {
                                throw new InvalidLayoutException("Referenced tree type not found!");
                            }

                            TreeTypeMapping referenceMapping = GetTreeTypeMappingByTreeType(referenceTreeType);

                            // The referenced tree type is resolved once per object matched by the
                            // reference's selector.
                            variableManager.PushContext(treeTypeRef.Variables);
                            // iterate over all objects which fit the selector
                            while (variableManager.Iterate())
                            {
                                ResolveTreeType(referenceTreeType, referenceMapping);
                            }
                            variableManager.Pop();
                        }
                    }
                }
            }


            //resolve sub node property grid types which are referenced in current tree item
            if (!treeItemType.IsVirtual)
            {
                // Non-virtual items only reach this point after a TryGetValue on this same key has
                // succeeded, either in ResolveTreeType or in the children loop above, so the
                // indexer finds the mapping.
                ItemTypeMapping itemTypeMapping = treeTypeMapping.ItemTypeMappings[treeItemType.Id];

                // The id is substituted again inside GetPropertyGridType. An id that ends up empty
                // gives null, and the item then gets no property items.
                propertyGridType = GetPropertyGridType(variableManager.SubstituteVariables(itemTypeMapping.PropertyGridType));

                if (propertyGridType != null)
                {
                    this.CreatePropertyItems(propertyGridType);
                    // This runs after the children loop, so the visitor sees this item's
                    // categories and properties only after every child tree item has been visited
                    // and left, and just before LeaveTreeItem.
                    this.VisitSubElements(currentElement);
                }
            }

            visitor.LeaveTreeItem(treeItemDefinition);
            //HERE VISITOR PATTERN VISITS THE END OF THIS NODE

            currentElement = currentElement.Parent;    //up again
        }

        /// <summary>
        /// This function creates the abstract element definitions of the property items specified by the layout.
        /// </summary>
        /// <param name="propertyGridType"></param>
        private void CreatePropertyItems(PropertyGridType propertyGridType)
        {
            // push the variable context onto the stack
            variableManager.PushContext(propertyGridType.Variables);

            //iterate over all objects which fit the selector
            while (variableManager.Iterate())
            {
                //resolve tree item
                this.ResolvePropertyGridType(propertyGridType);
            }

            // pop the variable context from the stack
            variableManager.Pop();
        }

        /// <summary>
        /// Maps the data model to category an property nodes.
        /// All value nodes are property nodes. Each container node is a category node.
        /// </summary>
        /// <param name="rootNode">Node to map.</param>
        private void CreateDataModelMapping(IWorkingNode rootNode, bool includeRoot)
        {
            CategoryMapping mapping;
            if (includeRoot)
            {
                mapping = new CategoryMapping(rootNode);
                mapping.Parent = currentElement;
                currentElement.SubElements.Add(mapping);
                currentElement = mapping;
            }

            // With includeRoot false, the node's children attach directly to the current element.
            // Nested nodes always recurse with true, so every deeper container becomes its own
            // CategoryMapping.
            foreach (IWorkingElement element in rootNode)
            {
                IWorkingValue value = element as IWorkingValue;

                if (value != null)
                {
                    // There is no Enabled check here, unlike CreatePropertyDefinition, so every
                    // value under the node is mapped.
                    var prop = new PropertyDefinition(value);
                    prop.Parent = currentElement;
                    currentElement.SubElements.Add(prop);
                }
                else
                {
                    IWorkingNode valueNode = element as IWorkingNode;

                    if (valueNode != null)
                    {
                        CreateDataModelMapping(valueNode, true);
                    }
                }
            }

            // The cursor is only moved back when this call moved it down.
            if (includeRoot)
                currentElement = currentElement.Parent;
        }

        private void ResolvePropertyGridType(PropertyGridType propertyGridType)
        {
            //add a fresh category definition to show all properties
            bool bAddedCategoryDefintion = false;
            Category cat;
            CategoryDefinition categoryDefinition;
            if (!string.IsNullOrEmpty(propertyGridType.Category))
            {
                cat = GetCategory(propertyGridType.Category);
                variableManager.PushContext(cat.Variables);
                if (CreateOrGetCategoryDefinition(cat, out categoryDefinition))
                {
                    bAddedCategoryDefintion = true;

                    categoryDefinition.Parent = currentElement;
                    currentElement.SubElements.Add(categoryDefinition);
                    currentElement = categoryDefinition;
                }
                else if (categoryDefinition != currentElement)
                {
                    // merged with a sibling category: its properties go into it
                    bAddedCategoryDefintion = true;
                    // This is a sibling merge. The existing category is already a child of
                    // currentElement, so its Parent leads back here when the cursor is restored at
                    // the end.
                    currentElement = categoryDefinition;
                }
                // The category's variables apply only while its label is resolved and the
                // definition is created. The entries below do not see them.
                variableManager.Pop();
            }

            foreach (PropertyGridEntryBase entry in propertyGridType.Entries)
            {
                SimpleProperty property = entry as SimpleProperty;
                if (property != null)
                {
                    //CreateProperties creates a propertydefinition for each variable definition
                    //usually, this would be only one.
                    CreateProperties(property);
                }
                else
                {
                    PropertyGridTypeRef propertyGridRef = entry as PropertyGridTypeRef;
                    if (propertyGridRef != null)
                    {
                        variableManager.PushContext(propertyGridRef.Variables);
                        // iterate over all objects which fit the selector
                        while (variableManager.Iterate())
                        {
                            // The id is looked up inside the loop so that it is substituted with
                            // each iteration's variable values.
                            PropertyGridType propertyGridType2 = this.GetPropertyGridType(propertyGridRef.PropertyGridId);

                            if (propertyGridType2 != null)
                            {
                                this.CreatePropertyItems(propertyGridType2);
                            }
                        }

                        variableManager.Pop();
                    }
                    else
                    {
                        DataModelMapping dataModelMapping = entry as DataModelMapping;
                        if (dataModelMapping != null)
                        {
                            // A source that does not resolve to a node adds nothing.
                            IWorkingNode node = variableManager.GetWorkingElement(dataModelMapping.DataModelSource) as IWorkingNode;

                            if (node != null)
                            {
                                this.CreateDataModelMapping(node, dataModelMapping.IncludeRoot);
                            }
                        }
                    }
                }
            }

            if (bAddedCategoryDefintion)
            {
                currentElement = currentElement.Parent;
            }
        }

        /// <summary>
        /// Creates a category definition from a category tag, 
        /// or, if there is already a category definition in the tree, 
        /// that has the same label as the category tag, and both are allowed to merge,
        /// returns this already-existing category defintion.
        /// The returnvalue indicates, if a new category has been created.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="categoryDefintion"></param>
        /// <returns></returns>
        private bool CreateOrGetCategoryDefinition(Category category, out CategoryDefinition categoryDefintion)
        {
            // The label is resolved with the category's variables already pushed by the caller. A
            // merge compares this resolved text, not the raw label.
            string label = this.ResolveComplexDataModelString(category.Label);
            //assumption: The Parent of this category is already created.

            //use category definition if label is the same and Merge-Attribute is 
            //MergeWithParent or MergeAlways
            CategoryDefinition parentDefinition = currentElement as CategoryDefinition;
            // The parent match is checked before the siblings, so with MergeAlways an equally
            // named parent wins over an equally named sibling.
            if (parentDefinition != null)
            {
                if (category.Merge == MergeType.MergeAlways || category.Merge == MergeType.MergeWithParent)
                {
                    if (parentDefinition.Name == label)
                    {
                        categoryDefintion = parentDefinition;
                        return false;
                    }
                }
            }
            //use category definition if label is the same and Merge-Attribute is 
            //MergeWithSibling or MergeAlways
            if ((category.Merge == MergeType.MergeAlways || category.Merge == MergeType.MergeWithSibling))
            {
                // Only direct children of the current element are searched, and the first category
                // with the same resolved label is reused.
                foreach (var element in currentElement.SubElements)
                {
                    CategoryDefinition otherCategory = element as CategoryDefinition;
                    if (otherCategory != null && otherCategory.Name == label)
                    {
                        categoryDefintion = otherCategory;
                        return false;
                    }
                }
            }
            categoryDefintion = this.CreateCategoryDefinition(category);
            return true;
        }

        private void CreateProperties(SimpleProperty property)
        {
            variableManager.PushContext(property.Variables);

            // Usually this yields a single property. Each matching variable binding adds one more.
            while (variableManager.Iterate())
            {
                //Create new property definition and check whether it contains a valid working element
                //with the current variable values
                PropertyDefinition propertyDefinition = this.CreatePropertyDefinition(property);
                if (propertyDefinition != null)
                {
                    //add new property definition to category definition
                    propertyDefinition.Parent = currentElement;
                    currentElement.SubElements.Add(propertyDefinition);
                }
            }

            variableManager.Pop();
        }

        /// <summary>
        /// Resolves the string. If the string contains a variable it is replaced with 
        /// the current value of the the variable.
        /// If str is null, the function returns null.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ResolveString(string str)
        {
            if (str != null)
                return variableManager.SubstituteVariables(str);
            return null;
        }

        private string ResolveComplexDataModelString(ComplexDataModelString str)
        {
            if (str != null)
            {
                // The string's own variables are pushed only for this substitution and popped
                // right after, so they do not leak into later lookups.
                variableManager.PushContext(str.Variables);
                string result = variableManager.SubstituteVariables(str.BaseString);
                variableManager.Pop();
                return result;
            }
            return null;
        }

        /// <summary>
        /// Creates a TreeItemDefinition from a TreTiteType-Node in the layout-file
        /// </summary>
        /// <param name="treeItemType"></param>
        /// <returns></returns>
        private TreeItemDefinition CreateTreeItemDefintion(TreeItemType treeItemType)
        {
            TreeItemDefinition treeItemDefinition = null;
            if (treeItemType.IsVirtual == false)
            {
                string label = ResolveComplexDataModelString(treeItemType.Label);
                treeItemDefinition = new TreeItemDefinition(label, false);
                treeItemDefinition.Resource = treeItemType.Resource;
                treeItemDefinition.DescriptionKey = ResolveComplexDataModelString(treeItemType.Description);
                treeItemDefinition.IconKey = ResolveComplexDataModelString(treeItemType.Icon);
                treeItemDefinition.HelpId = ResolveComplexDataModelString(treeItemType.HelpId);
                treeItemDefinition.PreSelectionId = ResolveString(treeItemType.PreSelectId);

                switch (treeItemType.Expand)
                {
                    case ExpandedMode.Always:
                        treeItemDefinition.Expand = true;
                        break;
                    case ExpandedMode.Never:
                        treeItemDefinition.Expand = false;
                        break;
                    // OnPreSelect expands the item at definition time, exactly like Always.
                    case ExpandedMode.OnPreSelect:
                        treeItemDefinition.Expand = true;
                        break;
                    case ExpandedMode.OnParentExpanded:
                        // Children are created while currentElement is the parent tree item, so
                        // this copies the parent's flag. At the root, or under a non-tree element,
                        // Expand keeps whatever the constructor set.
                        TreeItemDefinition parentDefinition = currentElement as TreeItemDefinition;
                        if (parentDefinition != null)
                        {
                            treeItemDefinition.Expand = parentDefinition.Expand;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                //element is a virtual preSelection element to reach the root node after PreSelect
                treeItemDefinition = new TreeItemDefinition(String.Empty, true);
            }

            return treeItemDefinition;
        }

        private CategoryDefinition CreateCategoryDefinition(Category category)
        {
            string label = ResolveComplexDataModelString(category.Label);
            CategoryDefinition catDefinition = new CategoryDefinition(label);
            // Label is dereferenced directly here, so every category reaching this point must have
            // a label, even though ResolveComplexDataModelString itself accepts null.
            catDefinition.Resource = category.Label.Resource;
            catDefinition.DescriptionKey = ResolveComplexDataModelString(category.Description);
            catDefinition.IconKey = ResolveComplexDataModelString(category.Icon);
            catDefinition.HelpId = ResolveComplexDataModelString(category.HelpId);

            switch (category.Expand)
            {
                case ExpandedMode.Always:
                    catDefinition.Expand = true;
                    break;
                case ExpandedMode.Never:
                    catDefinition.Expand = false;
                    break;
                case ExpandedMode.OnPreSelect:
                    catDefinition.Expand = true;
                    break;
                case ExpandedMode.OnParentExpanded:
                    // This only inherits when the direct parent is a category. Under a tree item,
                    // Expand keeps the constructor's value.
                    CategoryDefinition parentDefinition = currentElement as CategoryDefinition;
                    if (parentDefinition != null)
                    {
                        catDefinition.Expand = parentDefinition.Expand;
                    }
                    break;
            }

            return catDefinition;
        }

        private PropertyDefinition CreatePropertyDefinition(SimpleProperty property)
        {
            PropertyDefinition newProperty = null;
            
            IWorkingValue valueNode = variableManager.GetWorkingElement(property.DataModelSource) as IWorkingValue;

            // A source that is not a value, or a disabled value, yields null, and CreateProperties
            // drops it.
            if (valueNode != null && valueNode.Enabled)
            {
                newProperty = new PropertyDefinition(valueNode);

                // overwrite properties from value node properties with properties from layout.
                newProperty.HelpId = ResolveComplexDataModelString(property.HelpId);

                if (property.DisplayValue != null)
                {
                    newProperty.UpdateType = property.DisplayValue.UpdateType;
                    newProperty.InPlaceControl = property.DisplayValue.Control;
                }
            }

            return newProperty;
        }

        private TreeTypeMapping GetTreeTypeMappingByTreeType(TreeType treeType)
        {
            // A linear scan returns the first mapping, in dictionary order, whose TreeType
            // matches. A root tree uses the mapping named in ResolveTree, but a referenced tree
            // uses this first match.
            foreach (TreeTypeMapping value in this.layout.TreeTypeMappings.Values)
            {
                if (value.TreeType == treeType.Id)
                    return value;
            }

            // A referenced tree type must have at least one mapping. Unlike a missing child item
            // mapping, this is a layout error.
            throw new InvalidLayoutException("Tree mapping for tree type not found!");
        }

        private PropertyGridType GetPropertyGridType(string propertyGridTypeId)
        {
            // An empty result means "no grid" and returns null. A non-empty id that is not defined
            // in the layout throws.
            propertyGridTypeId = variableManager.SubstituteVariables(propertyGridTypeId);

            if (!String.IsNullOrEmpty(propertyGridTypeId))
            {
                PropertyGridType gridType;

                if (!this.layout.PropertyGridTypes.TryGetValue(propertyGridTypeId, out gridType))
                    throw new InvalidLayoutException("Referenced Property Grid Type not found!");

                return gridType;
            }

            return null;
        }

        private Category GetCategory(string categoryId)
        {
            categoryId = variableManager.SubstituteVariables(categoryId);

            if (!String.IsNullOrEmpty(categoryId))
            {
                Category category = this.layout.Categories[categoryId];

                if (category != null)
                {
                    return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Visits all child elements of the given element.
        /// </summary>
        /// <param name="elementDef">Element to visit.</param>
        private void VisitSubElements(ElementDefinition elementDef)
        {
            // Children are visited depth-first in insertion order. CategoryDefinition and
            // CategoryMapping nodes are both reported as categories with their contents in
            // between, and any other element kind is passed over.
            foreach (ElementDefinition subElement in elementDef.SubElements)
            {
                CategoryDefinition categoryDef = subElement as CategoryDefinition;
                if (categoryDef != null)
                {
                    visitor.VisitCategory(categoryDef);
                    VisitSubElements(categoryDef);
                    visitor.LeaveCategory(categoryDef);
                }
                else
                {
                    CategoryMapping categoryMap = subElement as CategoryMapping;
                    if (categoryMap != null)
                    {
                        visitor.VisitCategory(categoryMap);
                        VisitSubElements(categoryMap);
                        visitor.LeaveCategory(categoryMap);
                    }
                    else
                    {
                        PropertyDefinition property = subElement as PropertyDefinition;
                        if (property != null)
                        {
                            visitor.VisitProperty(property);
                        }
                    }
                }
            }
        }
    }
}

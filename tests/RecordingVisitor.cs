/*
 * Implements the layout visitor by appending one string per engine callback to Calls and keeping
 * the visited definitions in lists for later checks. Tree items and categories are named by asking
 * an en-US translation context for their Label; properties are written as name=value of their
 * working value. The static Apply builds working copies of the given context nodes keyed by name,
 * runs the layout creator over them with a new visitor and returns that visitor.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.LayoutEngine;
using torneTec.HostCoreServer.Translation;

namespace Tests
{
    /// <summary>
    /// Records the layout engine's calls, naming tree items and categories as the host's translation does.
    /// </summary>
    internal class RecordingVisitor : ILayoutVisitor
    {
        /// <summary>
        /// In the stub context, a definition type with no translator plug-in gets its ToString as
        /// label; with a plug-in lacking Label support, its Name translation is used.
        /// </summary>
        private readonly ITranslationContext translation = TranslatorFactory.CreateTranslationContext("en-US");

        public List<string> Calls { get; } = new List<string>();

        public List<ITreeItemDefinition> TreeItems { get; } = new List<ITreeItemDefinition>();

        public List<ICategoryDefinition> Categories { get; } = new List<ICategoryDefinition>();

        public List<IPropertyDefintion> Properties { get; } = new List<IPropertyDefintion>();

        public void VisitTreeItem(ITreeItemDefinition treeItemDef)
        {
            TreeItems.Add(treeItemDef);
            Calls.Add("+item " + Label(treeItemDef));
        }

        public void LeaveTreeItem(ITreeItemDefinition treeItemDef)
        {
            Calls.Add("-item " + Label(treeItemDef));
        }

        public void VisitCategory(ICategoryDefinition categoryDef)
        {
            Categories.Add(categoryDef);
            Calls.Add("+category " + Label(categoryDef));
        }

        public void LeaveCategory(ICategoryDefinition categoryDef)
        {
            Calls.Add("-category " + Label(categoryDef));
        }

        public void VisitProperty(IPropertyDefintion propertyDef)
        {
            Properties.Add(propertyDef);
            // The value is concatenated in its default string form under the current culture, so
            // 1500.0 reads '1500' and true reads 'True'.
            Calls.Add(propertyDef.WorkingValue.Name + "=" + propertyDef.WorkingValue.Value);
        }

        private string Label(object definition)
        {
            // The cast expects a string; a translation of another type throws
            // InvalidCastException.
            return (string)translation.Translate(definition, TranslatableProperty.Label);
        }

        /// <summary>
        /// Applies the layout's tree to working copies of the contexts.
        /// </summary>
        public static RecordingVisitor Apply(string layoutFile, string treeName, params ConsistentNode[] contexts)
        {
            Dictionary<string, IWorkingElement> data = new Dictionary<string, IWorkingElement>();
            foreach (ConsistentNode context in contexts)
            {
                // Dictionary.Add throws ArgumentException on a repeated name, so the contexts must
                // have distinct names.
                data.Add(context.Name, context.CreateWorking());
            }
            RecordingVisitor visitor = new RecordingVisitor();
            new LayoutCreator(layoutFile, treeName).ApplyLayout(data, visitor);
            return visitor;
        }
    }
}

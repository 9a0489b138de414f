/*
 * Interfaces through which a layout walk hands tree items, categories and properties to a visitor.
 * Each one exposes only the read-only settings the visitor needs.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.Data;

namespace torneTec.HostCoreServer.LayoutEngine
{
	/// <summary>
	/// Each tree item and each category gets a Visit call and later a matching Leave call, while a
	/// property gets a single call. LayoutVisitor builds its node stack on that pairing.
	/// </summary>
	public interface ILayoutVisitor
	{
		void VisitTreeItem(ITreeItemDefinition treeItemDef);
		void LeaveTreeItem(ITreeItemDefinition treeItemDef);
		void VisitCategory(ICategoryDefinition categoryDef);
		void LeaveCategory(ICategoryDefinition categoryDef);
		void VisitProperty(IPropertyDefintion propertyDef);
	}

	public interface ITreeItemDefinition
	{
		bool Virtual { get; }
		bool Expand { get; }
		string PreSelectionId { get; }
		string HelpId { get; }
		Dictionary<string, CustomActionSource> ContextMenu { get; }
	}

	public interface ICategoryDefinition
	{
		bool Expand { get; }
		string HelpId { get; }
	}

	public interface IPropertyDefintion
	{
		IWorkingValue WorkingValue { get; }
		bool ForceReadOnly { get; }
		DisplayValueUpdateType UpdateType { get; }
		string HelpId { get; }
		Control InPlaceControl { get; }
	}
}

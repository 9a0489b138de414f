/*
 * Exposes data-model properties of elements by name for automation. It walks a layout as a visitor
 * to learn which working values appear under which element, and matches each one to an
 * AutomatableProperty of that element's entity type. With a root, the constructor creates a
 * working copy of every root context, subscribes proxy-managed copies and the root's refresh
 * event, and walks the first layout. Without a root, only the single element gets an empty
 * property table. Reads and writes go to the working values, and Commit checks every context and
 * commits them only if all checks pass. A refresh or proxy update rebuilds the tables and walks
 * the layout again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.HostCoreServer.DataAccess.DeviceTopology.Contract;
using torneTec.HostCoreServer.DataAccess.ModelTopology;
using torneTec.HostCoreServer.DataAccess.ModelTopology.Contract;
using torneTec.HostCoreServer.DataModel;
using torneTec.HostCoreServer.DataModel.PropertyAccess;
using torneTec.HostCoreServer.DataModel.SystemConfiguration;
using torneTec.HostCoreServer.DeviceTopology.SlaveObjects;
using torneTec.HostCoreServer.HardwareTopology;
using torneTec.HostCoreServer.IOFunctionLibrary.IOFunctionManagement.PluginIOFcnLib;
using torneTec.HostCoreServer.LayoutEngine;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.Translation;
using torneTec.HostCoreServer.Translator;
using Tuple = torneTec.Common.Foundation.FundamentalTypes.Tuple;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
	class PropertyHandler : ILayoutVisitor, IDisposable
	{
		/// <summary>
		/// Static, so all handlers share one translator to find entity types.
		/// </summary>
		private static PropertyIdTranslator PropIdTranslator = new PropertyIdTranslator();
		private bool disposed;
		private readonly IElementHelper elementHelper;
		private Dictionary<string, IWorkingElement> workingContexts;
		private ITranslationContext translator;

		/// <summary>
		/// Elements in scope during the layout walk, each paired with its entity type. The top
		/// entry receives the properties that VisitProperty finds, and a null entity type marks a
		/// placeholder whose properties are ignored.
		/// </summary>
		private Stack<Pair<object, EntityType>> elements;
		private Dictionary<string, object> elementById;
		/// <summary>
		/// Maps each element to its automation property names, and each name to the automatable
		/// property and the layout definition that holds its working value.
		/// </summary>
		private Dictionary<object, Dictionary<string /* name */, Pair<AutomatableProperty, IPropertyDefintion>>> elementProperties;
		// helps to avoid property duplications
		private HashSet<IWorkingValue> properties;

		internal PropertyHandler(IElementHelper elementHelper)
		{
			this.elementHelper = elementHelper;
			// Translated values returned by GetPropertyValue always use the en-US culture.
			translator = new TranslationContext("en-US");
			workingContexts = new Dictionary<string, IWorkingElement>();
			// The lookup tables must exist before the layout walk below and before the
			// single-element entry is added.
			Initialize();
			// are there any contexts?
			if (this.elementHelper.Root != null)
			{
				// The edit status is reported before the working copies are made. Dispose, Commit
				// and Cancel later report disposed, write-done and cancel.
				elementHelper.Root.OnConfigurationStatusChanged(ConfigurationStatus.isEdit);
				// For automaion scenario, consider about first layout only. In future if more than
				// one layout comes then it has to be changed.
				elementHelper.Root.RefreshDisplay += DataModelChangedEventListener;
				LayoutStruct layoutStruct = elementHelper.Root.Layouts.First();
				// create working consistents
				foreach (var contextPair in elementHelper.Root.Contexts)
				{
					// are there manageable contexts?
					IProxyManager proxy = ProxyManagerBase.GetProxy(contextPair.Value);
					if (proxy != null)
					{
						// The new working copy's manager and guid are handed back to its proxy,
						// and the proxy's update event triggers a rebuild of the tables.
						WorkingElement workingElement = proxy.CreateWorking() as WorkingElement;
						proxy.SetWorkingManager(workingElement.Manager, workingElement.Guid);
						proxy.WorkingUpdated += DataModelChangedEventListener;
						// Keyed by context name, and this dictionary is what ApplyLayout hands to
						// the resolver.
						workingContexts.Add(contextPair.Key, workingElement);
					}
					// standard consistents
					else
					{
						workingContexts.Add(contextPair.Key, contextPair.Value.CreateWorking());
					}
				}
				// analyze layout
				AnalyzeLayout();
			}
			// single element
			else
			{
				// No layout is walked on this path, so the element's table stays empty and
				// GetPropertyNames returns nothing for it.
				elementProperties.Add(this.elementHelper.Element, new Dictionary<string, Pair<AutomatableProperty, IPropertyDefintion>>());
			}
		}

		private void Initialize()
		{
			// Replaces all four tables, so the results of any earlier walk are dropped before a
			// rebuild.
			elements = new Stack<Pair<object, EntityType>>();
			elementById = new Dictionary<string, object>();
			elementProperties = new Dictionary<object, Dictionary<string, Pair<AutomatableProperty, IPropertyDefintion>>>();
			properties = new HashSet<IWorkingValue>();

			// build element lookup table as this facilitates later operations
			string preSelectionId;
			foreach (object element in elementHelper.GetObjects())
			{
				if (elementHelper.TryGetPreSelectionId(element, out preSelectionId))
				{
					// Two objects reporting the same pre-selection id make Add throw
					// ArgumentException.
					elementById.Add(preSelectionId, element);
				}
				// Every object gets a property table, even one without a pre-selection id that no
				// tree item can reach.
				if (!elementProperties.ContainsKey(element))
				{
					elementProperties.Add(element, new Dictionary<string, Pair<AutomatableProperty, IPropertyDefintion>>());
				}
			}
		}

		private void AnalyzeLayout()
		{
			LayoutStruct layoutStruct = elementHelper.Root.Layouts.First();
			LayoutCreator layoutCreator = new LayoutCreator(layoutStruct.FileName, layoutStruct.TreeName);
			// The root is the bottom of the stack, so properties outside any pre-selected tree
			// item are attached to the root; it is popped once the walk ends.
			elements.Push(Tuple.GetPair<object, EntityType>(elementHelper.Root, PropIdTranslator.GetEntityType(elementHelper.Root, elementHelper)));
			// This handler is the visitor, so the resolver calls back into VisitTreeItem,
			// VisitProperty and LeaveTreeItem while it runs.
			layoutCreator.ApplyLayout(workingContexts, this);
			elements.Pop();
		}

		~PropertyHandler()
		{
			Dispose(false);
		}

		/// <summary>
		/// GC.SuppressFinalize is not called, so the finalizer still runs later, but it finds
		/// disposed already set and does nothing.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (this.elementHelper.Root != null)
				{
					elementHelper.Root.RefreshDisplay -= DataModelChangedEventListener;
					foreach (IWorkingElement workingElement in workingContexts.Values)
					{
						IProxyManager proxy = ProxyManagerBase.GetProxy(workingElement);
						if (proxy != null)
						{
							proxy.WorkingUpdated -= DataModelChangedEventListener;
						}
					}
					elementHelper.Root.OnConfigurationStatusChanged(ConfigurationStatus.isDisposed);
				}
				disposed = true;
			}
		}

		/// <summary>
		/// Only tree items with a pre-selection id push an element, and LeaveTreeItem pops under
		/// the same condition, which keeps the stack balanced.
		/// </summary>
		public void VisitTreeItem(ITreeItemDefinition treeItemDef)
		{
			if (!string.IsNullOrEmpty(treeItemDef.PreSelectionId))
			{
				// pre-selection found?
				object element;
				if (elementById.TryGetValue(treeItemDef.PreSelectionId, out element))
				{
					IElementHelper helper = ElementHelper.Create(element);
					// A known element gets its entity type from the translator, using a helper
					// created for that element.
					elements.Push(Tuple.GetPair<object, EntityType>(element, PropIdTranslator.GetEntityType(element, helper)));
				}
				else
				{
					// create new element and store lookup id
					element = new object();
					elementById.Add(treeItemDef.PreSelectionId, element);
					elementProperties.Add(element, new Dictionary<string, Pair<AutomatableProperty, IPropertyDefintion>>());
					elements.Push(Tuple.GetPair<object, EntityType>(element, null));
				}
			}
		}

		public void LeaveTreeItem(ITreeItemDefinition treeItemDef)
		{
			if (!string.IsNullOrEmpty(treeItemDef.PreSelectionId))
			{
				elements.Pop();
			}
		}

		public void VisitCategory(ICategoryDefinition categoryDef)
		{
		}

		public void LeaveCategory(ICategoryDefinition categoryDef)
		{
		}

		public void VisitProperty(IPropertyDefintion propertyDef)
		{
			// The stack is never empty during a walk, because AnalyzeLayout pushes the root first.
			Pair<object, EntityType> currentElement = elements.Peek();

			EntityType entityType = currentElement.Second;
			if (entityType != null)
			{
				IWorkingValue workingValue = propertyDef.WorkingValue;
				// HashSet.Add returns false for a working value seen before, so a value shown at
				// several places in the layout is bound only to the first element it was visited
				// under.
				if (properties.Add(workingValue))
				{
					// Get the corresponding AutProp
					AutomatableProperty autProp = 
						entityType.GetAutomatableProperty(workingValue.GetPath(workingValue.Root));
					if (autProp != null)
					{
						// Two different working values that map to the same automation name on one
						// element make Add throw ArgumentException.
						elementProperties[currentElement.First].Add(autProp.Name,
							Tuple.GetPair<AutomatableProperty, IPropertyDefintion>(autProp, propertyDef));
					}
				}
			}
		}

		internal IEnumerable<string> GetPropertyNames(object element)
		{
			// Returns a copy of the names, so it does not change when a rebuild replaces the
			// tables. An element with no table throws KeyNotFoundException.
			return new List<string>(elementProperties[element].Keys);
		}

		internal bool IsPropertyReadOnly(object element, string name)
		{
			bool readOnly = false;
			Pair<AutomatableProperty, IPropertyDefintion> property;
			if (elementProperties[element].TryGetValue(name, out property))
			{
				// A property is read-only if either its working value or its layout definition
				// says so. An unknown name gives false.
				readOnly = property.Second.WorkingValue.ReadOnly || property.Second.ForceReadOnly;
			}
			return readOnly;
		}

		internal object GetPropertyValue(object element, string name)
		{
			object value = null;
			Pair<AutomatableProperty, IPropertyDefintion> property;
			if (elementProperties[element].TryGetValue(name, out property))
			{
				// The working value is first converted to its automation form. For translated
				// properties it is replaced by the en-US translation of its config option, and an
				// unknown name gives null.
				value = property.First.GetAutomationValue(property.Second.WorkingValue.Value);
				if (property.First.TranslateValue)
				{
					value = translator.Translate(property.Second.WorkingValue, TranslatableProperty.ConfigOption);
				}
			}
			return value;
		}

		internal bool SetPropertyValue(object element, string name, object value)
		{
			bool set = false;
			Pair<AutomatableProperty, IPropertyDefintion> property;
			if (elementProperties[element].TryGetValue(name, out property))
			{
				IWorkingValue workingValue = property.Second.WorkingValue;
				// The converted value is assigned only if its runtime type exactly matches that of
				// the current value, so, for example, an int is not written into a string value.
				object internalValue = property.First.GetInternalValue(value);
				if (internalValue.GetType() == workingValue.Value.GetType())
				{
					workingValue.Value = internalValue;
					set = true;
				}
				if (set)
				{
					// The value is checked after it has been assigned, so when the check reports
					// rsError the method returns false but the new value stays in the working
					// copy.
					set = workingValue.Check() != CheckResultCode.rsError;
				}
			}
			return set;
		}

		internal bool Commit()
		{
			// Commit goes ahead only if every context's check returns rsOk, so any other result
			// blocks it. All contexts are checked even after one fails.
			bool commit = true;
			List<CheckResult> results = new List<CheckResult>();
			// check
			foreach (IWorkingElement workingElement in workingContexts.Values)
			{
				CheckResultCode resultCode = workingElement.Check();
				commit = commit && resultCode == CheckResultCode.rsOk;
				if (workingElement.LastCheckResult != null)
				{
					results.AddRange(workingElement.LastCheckResult);
				}
			}
			if (commit)
			{
				// no errors -> commit
				foreach (IWorkingElement workingElement in workingContexts.Values)
				{
					// Each working element is committed in two steps, and then its proxy, if any,
					// is told to update the consistent data.
					workingElement.SimpleCommit();
					workingElement.MetaCommit();
					// sync with consistent data
					IProxyManager proxy = ProxyManagerBase.GetProxy(workingElement);
					if (proxy != null)
					{
						proxy.UpdateConsistent();
					}
				}
				// The write-done status is reported only after a successful commit. A failed check
				// reports nothing and leaves the working copies as they are.
				if (elementHelper.Root != null)
					elementHelper.Root.OnConfigurationStatusChanged(ConfigurationStatus.isWriteDone);
			}
			return commit;
		}

		internal void Cancel()
		{
			if (elementHelper.Root != null)
				elementHelper.Root.OnConfigurationStatusChanged(ConfigurationStatus.isCancel);
		}

		private void DataModelChangedEventListener(object sender, EventArgs args)
		{
			// Rebuilds the tables and walks the layout again over the existing working copies
			// without creating new ones. This listener is subscribed only when a root exists,
			// which AnalyzeLayout requires.
			Initialize();
			AnalyzeLayout();
		}
	}
}

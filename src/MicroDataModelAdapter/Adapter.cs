/*
 * Builds a plain tree of named nodes and string values from a data source plugin. It takes the
 * plugin's first layout, swaps it for its Table variant, creates a working copy of every data
 * context, and lets LayoutVisitor collect the elements while the layout is applied. Labels and
 * values are translated in the UI culture of the thread that constructed the adapter. The plugin
 * is told when configuration opens, and after the tree is built that it is running and then
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.DataModel;
using torneTec.HostCoreServer.LayoutEngine;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.MicroDataModelAdapter
{
	public class Adapter
	{
		internal const bool PRUNE_EMPTY_TREE_ITEMS = true;
		internal const bool PRUNE_EMPTY_CATEGORIES = true;

		private IAdapterPlugin dataSource;

		#region Culture

		private IFormatProvider formatProvider;
		private ITranslationContext translationContext;

		#endregion

		private Dictionary<string, IWorkingElement> workingContexts = new Dictionary<string, IWorkingElement>();

		#region Constructor

		public Adapter (
			object dataSource)
		{
			// GetStructuredData needs dataSource to implement IAdapterPlugin, because any other
			// object leaves this field null.
			this.dataSource = dataSource as IAdapterPlugin;
		
			// The culture is captured once here, so a later change to the thread culture does not
			// affect this adapter.
			CultureInfo serverCulture = Thread.CurrentThread.CurrentUICulture;
			this.formatProvider = serverCulture;
			this.translationContext = TranslatorFactory.CreateTranslationContext(serverCulture.Name);
		}

		#endregion Constructor

		#region Create Tree

		public NodeElement GetStructuredData()
		{
			this.dataSource.OnConfigurationStatusChanged(ConfigurationStatus.Open);

			LayoutCreator layout = null;
			foreach (LayoutStruct ls in dataSource.Layouts)
			{
				string tablename;
				// Only the first layout is used, and at least one layout is required. For example,
				// Main.layout becomes MainTable.layout and Main becomes MainTable, while the tree
				// name gets "Table" appended.
				if (ls.FileName.EndsWith(".layout"))
				{
					tablename = ls.FileName.Substring(0, ls.FileName.LastIndexOf(".layout")) + "Table.layout";
				}
				else
				{
					tablename = ls.FileName + "Table";
				}
				layout = new LayoutCreator(tablename, ls.TreeName + "Table");
				break;
			}

			// Contexts are rebuilt on each call. An element with a proxy gets a working copy whose
			// manager and Guid are registered back on the proxy; other elements use CreateWorking
			// directly.
			workingContexts.Clear();
			foreach (KeyValuePair<string, IConsistentElement> pair in dataSource.Contexts)
			{
				IProxyManager proxy = ProxyManagerBase.GetProxy(pair.Value);
				if (proxy != null)
				{
					var working = proxy.CreateWorking() as WorkingElement;
					proxy.SetWorkingManager(working.Manager, working.Guid);
					workingContexts.Add(pair.Key, working);
				}
				else
				{
					workingContexts.Add(pair.Key, pair.Value.CreateWorking());
				}
			}

			LayoutVisitor visitor = new LayoutVisitor(this);
			layout.ApplyLayout(this.workingContexts, visitor);

			this.dataSource.OnConfigurationStatusChanged(ConfigurationStatus.Running);
			this.dataSource.OnConfigurationStatusChanged(ConfigurationStatus.Loaded);

			return visitor.Root;
		}

		#endregion

		#region Internal Helpers
		
		internal IFormatProvider FormatProvider
		{
			get { return formatProvider; }
		}

		internal bool TryTranslate(object entity, TranslatableProperty property, out object translation)
		{
			return translationContext.Translate(entity, property, out translation);
		}

		internal object Translate(object entity, TranslatableProperty property)
		{
			return translationContext.Translate(entity, property);
		}

		#endregion
	}
}

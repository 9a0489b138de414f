/*
 * Data holders for parsed layout definitions. DataModelSource pairs a context name with a path
 * that may contain {id} variable references, which VariableManager resolves later.
 * DataModelMapping wraps such a source as a property grid entry, and Category carries per-element
 * variables and display options. The enums choose control kinds, merging, expansion and update
 * behaviour.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.Data;

namespace torneTec.HostCoreServer.LayoutEngine
{
	public enum ControlType
	{
		Default,
		Textbox,
		ListBox,
		Checkbox,
		RadioButton,
		UpDownControl,
		Trackbar,
		MultilineTextbox,
		CustomActionButton
	}

	// source context and data model node path
	class DataModelSource
	{
		private readonly string context;
		private readonly string path;

		/// <summary>
		/// Stores the path as written. Substitution and trimming happen at each resolution, so the
		/// same source can point to different elements as variable values change.
		/// </summary>
		public DataModelSource(string context, string path)
		{
			this.context = context;
			this.path = path;
		}

		public string Context
		{
			get { return context; }
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Returns "context - path", for example "main - .\Ch{n}".
		/// </summary>
		public override string ToString()
		{
			return context + " - " + path;
		}
	}

	/// <summary>
	/// Represents elements with labels and in a hierarchical sequence.
	/// </summary>
	class DataModelMapping : PropertyGridEntryBase
	{
		private readonly DataModelSource dataModelSource;
		private bool includeRoot;

		/// <summary>
		/// The root path is fixed at construction, while IncludeRoot can still be changed
		/// afterwards.
		/// </summary>
		public DataModelMapping(string context, string rootNodePath, bool includeRoot)
		{
			this.dataModelSource = new DataModelSource(context, rootNodePath);
			this.includeRoot = includeRoot;
		}

		public DataModelSource DataModelSource
		{
			get { return dataModelSource; }
		}

		public bool IncludeRoot
		{
			get { return includeRoot; }
			set { includeRoot = value; }
		}
	}

	class Category
	{
		#region Attributes

		private readonly string id;
		private ComplexDataModelString label;
		private ComplexDataModelString icon;
		private ComplexDataModelString description;
		private ComplexDataModelString helpId;
		private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
		/// <summary>
		/// These defaults, merge always and always expanded, apply until the setters are called.
		/// </summary>
		private MergeType mergeType = MergeType.MergeAlways;
		private ExpandedMode expand = ExpandedMode.Always;

		#endregion

		#region Ctor

		public Category (string id)
		{
			this.id = id;
		}

		#endregion

		#region Properties

		public string Id
		{
			get
			{
				return id;
			}
		}

		public ComplexDataModelString Label
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
			}
		}

		public ComplexDataModelString Icon
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		public ComplexDataModelString Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		
		public ComplexDataModelString HelpId
		{
			get
			{
				return helpId;
			}
			set
			{
				helpId = value;
			}
		}

		public IList<VariableDefinitionBase> Variables
		{
			get
			{
				return variables;
			}
			set
			{
				variables = value;
			}
		}

		public MergeType Merge
		{
			get
			{
				return mergeType;
			}
			set
			{
				mergeType = value;
			}
		}

		public ExpandedMode Expand
		{
			get
			{
				return expand;
			}
			set
			{
				expand = value;
			}
		}

		#endregion
	}

	enum MergeType
	{
		MergeNever,
		MergeWithParent,
		MergeWithSibling,
		MergeAlways
	}

	enum ExpandedMode
	{
		Never,
		OnParentExpanded,
		OnPreSelect,
		Always
	}

	public enum DisplayValueUpdateType
	{
		Never,
		Dependend,
		Monitoring
	}

	/// <summary>
	/// Flag values combine, so ReadOnly | Hide is 3.
	/// </summary>
	[Flags]
	enum DisplaySwitches
	{
		ReadOnly = 1,
		Hide = 2
	}
}

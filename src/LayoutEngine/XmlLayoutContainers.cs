/*
 * A context menu entry holding a label, a custom action source and a sender data model source (a
 * context plus a path), all settable and null until they are assigned.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
	class ContextMenuEntry
	{
		#region Fields

		private ComplexDataModelString label;

		private CustomActionSource actionSource;

		private DataModelSource sender;

		#endregion Fields

		#region Properties

		public ComplexDataModelString Label
		{
			get { return label; }
			set { label = value; }
		}

		public DataModelSource Sender
		{
			get { return sender; }
			set { sender = value; }
		}

		public CustomActionSource ActionSource 
		{
			get { return actionSource; }
			set { actionSource = value; }
		}

		#endregion Properties
	}
}

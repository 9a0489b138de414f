/*
 * Variable definition that pairs a DataModelSource, built from a context and a path, with a
 * DataModelGetter and an optional string-modifier action. The source is fixed at construction,
 * while the getter and modifier can be replaced later. ToString adds nothing to
 * VariableDefinitionBase.
 */
using System;

namespace torneTec.HostCoreServer.LayoutEngine
{
    internal sealed class DataModelValue : VariableDefinitionBase
    {
        private readonly DataModelSource dataModelSource;
        private DataModelGetter getter;
        private CustomActionSource stringModifier;

        public DataModelValue(string id, string context, string path, DataModelGetter getter)
            : base(id)
        {
            // The context and path are wrapped once here, so DataModelSource returns the same
            // instance on every read.
            dataModelSource = new DataModelSource(context, path);
            this.getter = getter;
        }

        public DataModelSource DataModelSource
        {
            get
            {
                return this.dataModelSource;
            }
        }

        public CustomActionSource StringModifier
        {
            get
            {
                return stringModifier;
            }
            set
            {
                stringModifier = value;
            }
        }

        public DataModelGetter Getter
        {
            get
            {
                return this.getter;
            }
            set
            {
                this.getter = value;
            }
        }

        #region Overrides

        /// <summary>
        /// Convert this instance to a string representation
        /// </summary>
        /// <returns>a string representation of this instance</returns>
        /// <seealso cref="System.Object.ToString"/>
        public override string ToString()
        {
            return base.ToString();
        }

        #endregion
    }
}

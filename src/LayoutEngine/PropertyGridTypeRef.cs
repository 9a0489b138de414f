/*
 * Holds, by id, a reference to a property grid type as one entry of another type's entry list,
 * with the variables given at the reference. The variables list starts empty, so an entry without
 * a Variables element still has a list.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Reference to a <see cref="PropertyGridType" />.
    /// </summary>
    internal class PropertyGridTypeRef: PropertyGridEntryBase
    {
        #region member declarations

        private readonly string propertyGridId;
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        #endregion

        #region Ctor

        public PropertyGridTypeRef(string refId)
        {
            propertyGridId = refId;
        }

        #endregion

        #region Properties

        public string PropertyGridId
        {
            get { return propertyGridId; }
        }

        public IList<VariableDefinitionBase> Variables
        {
            get { return variables; }
            set { variables = value; }
        }

        #endregion
    }
}

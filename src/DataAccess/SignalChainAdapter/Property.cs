/*
 * Stores one value per IEntityBase key in a private dictionary. The bulk GetValues and SetValues
 * methods go through the indexer, so bulk calls behave exactly like single reads and writes.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.DataAccessService;

namespace torneTec.HostCoreServer.DataAccess.SignalChainAdapter
{
    public class Property : IProperty<IEntityBase, object>
    {
        private Dictionary<IEntityBase, object> dictionary = new Dictionary<IEntityBase, object>();

        public object this[IEntityBase key]
        {
            get
            {
                // Reading a key that was never set throws KeyNotFoundException, so check
                // IsAvailable first when a key may be absent.
                return this.dictionary[key];
            }
            set
            {
                // Assigning to an existing key replaces its value instead of throwing on the
                // duplicate.
                this.dictionary[key] = value;
            }
        }

        #region IProperty<IEntityBase,object> Members


        public IEnumerable<object> GetValues(IEnumerable<IEntityBase> keys)
        {
            // Results follow the order of keys, and one missing key aborts the whole call.
            List<object> values = new List<object>();
            foreach (IEntityBase key in keys)
                values.Add(this[key]);
            return values;
        }


        public bool IsAvailable(IEntityBase key)
        {
            return dictionary.ContainsKey(key);
        }

        public void SetValues(IEnumerable<KeyValuePair<IEntityBase, object>> data)
        {
            foreach (KeyValuePair<IEntityBase, object> pair in data)
                this[pair.Key] = pair.Value;
        }


        #endregion
    }
}

/*
 * Exposes property listing, read-only checks, reads and writes for any element ElementHelper
 * supports. Each call wraps the element in a fresh helper and a PropertyHandler, which is disposed
 * when the call returns. SetValues writes several properties in order and restores earlier writes
 * if one fails.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
    public class SignalChainAutomationAdapter : ISignalChainAutomationAdapter
    {
        public IEnumerable<string> GetPropertyNames(object element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Unsupported element types make ElementHelper.Create throw ArgumentException before
            // any handler is created.
            IElementHelper helper = ElementHelper.Create(element);
            using (PropertyHandler handler = new PropertyHandler(helper))
            {
                return handler.GetPropertyNames(element);
            }
        }

        public bool IsReadOnly(object element, string propertyName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            IElementHelper helper = ElementHelper.Create(element);
            using (PropertyHandler handler = new PropertyHandler(helper))
            {
                return handler.IsPropertyReadOnly(element, propertyName);
            }
        }

        public object GetValue(object element, string propertyName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            IElementHelper helper = ElementHelper.Create(element);
            using (PropertyHandler handler = new PropertyHandler(helper))
            {
                return handler.GetPropertyValue(element, propertyName);
            }
        }

        /// <summary>
        /// For pairs A, B, C where setting C fails, B and then A are set back to the values read
        /// before their writes. Cancel is then called and false returned. If every set succeeds,
        /// the result of Commit is returned.
        /// </summary>
        public bool SetValues(object element, IEnumerable<Pair<string, object>> propertyValues)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            IElementHelper helper = ElementHelper.Create(element);
            using (PropertyHandler handler = new PropertyHandler(helper))
            {
                List<Pair<string, object>> previousValues = new List<Pair<string, object>>();
                foreach (Pair<string, object> propertyValue in propertyValues)
                {
                    // The old value is read before writing, so a later failure can restore it.
                    object previousValue = handler.GetPropertyValue(element, propertyValue.First);
                    if (handler.SetPropertyValue(element, propertyValue.First, propertyValue.Second))
                    {
                        previousValues.Add(new Pair<string, object>(propertyValue.First, previousValue));
                    }
                    else
                    {
                        // restore the values already written, newest first
                        for (int index = previousValues.Count - 1; index >= 0; index--)
                        {
                            Pair<string, object> restoreValue = previousValues[index];
                            handler.SetPropertyValue(element, restoreValue.First, restoreValue.Second);
                        }

                        // The failed property itself is not in previousValues, so only the
                        // successfully written ones were set back above.
                        handler.Cancel();
                        return false;
                    }
                }

                return handler.Commit();
            }
        }
    }
}

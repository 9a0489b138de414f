using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Manages the value of ValueEnumerationVariableDefinition
    /// iterates once of all possible string representations.
    /// set to a certain value
    /// or inequal to all possible options.
    /// only variables of this type have an index member.
    /// </summary>
    internal class EnumerableVariableInstance : VariableInstance
    {
        #region Internal

        /// <summary>
        /// -1 means no representation has been chosen by iteration yet. The first Iterate moves it
        /// to 0.
        /// </summary>
        int index;
        IList<string> representations;
        bool iterating;
        
        #endregion //Internal

        #region Constructors

        /// <summary>
        /// Creates a new instance of EnumerableVariableInstance
        /// </summary>
        /// <param name="variable">Variable for this instance</param>
        public EnumerableVariableInstance(VariableDefinitionBase variable)
            : base(variable,null)
        {
            // The base value starts as null. It is only filled by SetInitialValue or Iterate.
            index = -1;
        }

        #endregion //Constructors
        #region Properties

        /// <summary>
        /// Gets the index of the representation list
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// Gets or sets all possible string representations for this variable
        /// </summary>
        public IList<string> Representation
        {
            get
            {
                return this.representations;
            }
            set
            {
                this.representations = value;
            }
        }
        #endregion

        /// <summary>
        /// Sets the initial value of the variable instance
        /// </summary>
        public void SetInitialValue()
        {
            // This throws if Representation was never assigned. An empty list leaves the value
            // unchanged. The index is not moved, so a later Iterate still starts at element 0.
            if (this.representations.Count > 0)
            {
                value = this.representations[0];
            }
        }

        /// <summary>
        /// True if the variable is set iteratively and
        /// not by its initial value
        /// </summary>
        public bool Iterating
        {
            get
            {
                return iterating;
            }
        }

        /// <summary>
        /// True if the variable can be iterated further
        /// i.e. if index is lower.
        /// </summary>
        public bool CanIterate()
        {
            // Example: with 3 representations this is true for index -1, 0 and 1 and false at 2.
            // An empty list always gives false.
            if (representations.Count > 0 && index < representations.Count - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// iterate the variable value
        /// </summary>
        public void Iterate()
        {
            // Callers must check CanIterate first. Otherwise the index runs past the end and the
            // list indexer throws.
            iterating = true;
            index++;
            this.value = this.representations[index];
        }

        /// <summary>
        /// Reset iteration so that initial value
        /// gets set
        /// </summary>
        public void Reset()
        {
            // This restores the constructor state. The value is cleared rather than set to the
            // first representation, and the representations are kept.
            index = -1;
            this.iterating = false;
            this.value = null;
        }
    }
}

/*
 * Carries one decoded data dictionary as event arguments.
 */
namespace Evritix.Library.Utility
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    public class DataEventArgs : EventArgs
    {
        #region Fields

        private readonly IDictionary<string, object> data;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Only this assembly and derived classes can create it. The dictionary reference is stored
        /// as given, so later changes to it show through Data.
        /// </summary>
        protected internal DataEventArgs(IDictionary<string, object> data)
        {
            this.data = data;
        }

        #endregion

        #region Public Properties

        public IDictionary<string, object> Data
        {
            get
            {
                return this.data;
            }
        }

        #endregion
    }
}

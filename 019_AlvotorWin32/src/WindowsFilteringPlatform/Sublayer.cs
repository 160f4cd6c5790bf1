using System;
using System.Collections.Generic;
using Alvotor.Win32.WindowsFilteringPlatform.Filters;


namespace Alvotor.Win32.WindowsFilteringPlatform
{
    /// <summary>
    /// Describes a sublayer to create: name, description, weight and its filters. Engage turns each
    /// one into a native sublayer.
    /// </summary>
    public class Sublayer
    {
        #region Private members

        private string _name = "";
        private string _description = "";
        private int _weight = -1; // Set to auto-weight

        #endregion

        #region Public interface

        /// <summary>
        /// Unique friendly name for the rule
        /// </summary>
        public string Name
        {
            get
            {
                // Null or whitespace-only names are normalised to "", so the getter never returns
                // null.
                if (String.IsNullOrWhiteSpace(_name))
                    _name = "";
                return _name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// Friendly description for the rule
        /// </summary>
        public string Description
        {
            get
            {
                // Same normalisation as Name: null or blanks read back as "".
                if (String.IsNullOrWhiteSpace(_description))
                    _description = "";
                return _description;
            }
            set { _description = value; }
        }

        /// <summary>
        /// Determines the weighting of the filter.
        /// [0, 65535] set the value.
        /// -1 is auto-weighting.
        /// </summary>
        public int Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                // Clamped to [-1, 65535] so the ushort cast in Engage cannot wrap; e.g. -5 becomes
                // -1 and 70000 becomes 65535.
                _weight = value;
                if (_weight < -1)
                    _weight = -1;
                if (_weight > 65535)
                    _weight = 65535;
            }
        }

        private List<Filter> _filters  = null;
        /// <summary>
        /// Collection of filters
        /// </summary>
        public List<Filter> Filters
        {
            get
            {
                // Created on first access, so callers can add filters without a null check.
                if (_filters == null)
                    _filters = new List<Filter>();
                return _filters;
            }
        }

        #endregion

        #region Constructors

        public Sublayer() 
        { 
        }

        /// <summary>
        /// Instantiate a new sublayer instance
        /// </summary>
        /// <param name="name">Unique friendly name for the rule</param>
        /// <param name="description">Friendly description for the rule</param>
        /// <param name="weight">Weighting of the rule</param>
        public Sublayer(string name, string description, int weight = -1)
        {
            // Assigned through the properties so the name normalisation and weight clamp apply.
            Name = name;
            Description = description;
            Weight = weight;
        }

        #endregion
    }
}

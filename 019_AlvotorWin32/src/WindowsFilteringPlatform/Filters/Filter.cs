using System;
using System.Collections.Generic;
using Alvotor.Win32.WindowsFilteringPlatform.FilterConditions;


namespace Alvotor.Win32.WindowsFilteringPlatform.Filters
{
    /// <summary>
    /// Describes one WFP filter: action, layer, weight and conditions that must all match. It is
    /// added through its Sublayer.
    /// </summary>
    public class Filter
    {
        #region Private members

        private string _name = "";
        private string _description = "";
        private int _weight = -1; // Set to auto-weight
        private FilterAction _action;
        private FilterLayer _layer;
        private List<FilterCondition> _conditions;

        #endregion

        #region Public interface

        /// <summary>
        /// Unique friendly name for the rule
        /// </summary>
        public string Name
        {
            get
            {
                // Null or whitespace-only names read back as "", never null.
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
                // Same normalisation for the description.
                if (String.IsNullOrWhiteSpace(_description))
                    _description = "";
                return _description;
            }
            set { _description = value; }
        }

        /// <summary>
        /// Determines the weighting of the filter.
        /// [0, 255] set the value.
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
                // Clamped to [-1, 255] so the byte cast in Engage cannot wrap; e.g. 300 becomes
                // 255 and -7 becomes -1.
                _weight = value;
                if (_weight < -1)
                    _weight = -1;
                if (_weight > 255)
                    _weight = 255;
            }
        }

        /// <summary>
        /// The action to take when filter conditions are met.
        /// </summary>
        public FilterAction Action
        {
            get
            {
                return _action;
            }
            set { _action = value; }
        }

        /// <summary>
        /// The layer against which the filter can be used.
        /// </summary>
        public FilterLayer Layer
        {
            get
            {
                return _layer;
            }
            set { _layer = value; }
        }

        /// <summary>
        /// A collection of filter conditions.
        /// All the conditions must be satisfied by the packet to be filtered.
        /// </summary>
        public List<FilterCondition> Conditions
        {
            get
            {
                // Created lazily, so the list is never null and Engage can read Count directly.
                if (_conditions == null)
                    _conditions = new List<FilterCondition>();
                return _conditions;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Action and Layer at their enum defaults and Weight at -1, meaning auto-weight.
        /// </summary>
        public Filter() 
        { 
        }

        /// <summary>
        /// Instantiate a new filter instance
        /// </summary>
        /// <param name="name">Unique friendly name for the rule</param>
        /// <param name="description">Friendly description for the rule</param>
        /// <param name="action">The action to take when the conditions are met</param>
        /// <param name="layer">Network layer to which the rule should apply</param>
        /// <param name="weight">Weighting of the rule</param>
        public Filter(string name, string description, FilterAction action, FilterLayer layer, int weight = -1)
        {
            // Goes through the setters so the name, description and weight rules apply.
            Name = name;
            Description = description;
            Action = action;
            Layer = layer;
            Weight = weight;
        }

        #endregion
    }
}

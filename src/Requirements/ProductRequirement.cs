/*
 * Base type for an installation precondition. A subclass's Define sets isAvailable, isWarning and
 * the protected-set properties, and callers read IsAvailable, IsWarning, WarningText, NeedReboot
 * and BreakProccess afterwards. Until Define runs, the flags hold their defaults (false/null).
 */
using System;

namespace InstInterface.Requirements
{
    public abstract class ProductRequirement : IEquatable<ProductRequirement>
    {
        protected bool isAvailable;
        protected bool isWarning;
        private string _warningText;
        private string _externalLink;
        private bool _needReboot;
        private bool _breakProccess;
        private bool _noAddSoftware;

        public abstract string Name { get; }

        public bool IsAvailable
        {
            get { return isAvailable; }
        }

        public bool IsWarning
        {
            get { return isWarning; }
        }

        public string WarningText
        {
            get { return _warningText; }
            protected set { _warningText = value; }
        }

        public string ExternalLink
        {
            get { return _externalLink; }
            protected set { _externalLink = value; }
        }

        public bool NeedReboot
        {
            get { return _needReboot; }
            protected set { _needReboot = value; }
        }

        public bool BreakProccess
        {
            get { return _breakProccess; }
            protected set { _breakProccess = value; }
        }

        /// <summary>
        /// This is set by the caller before Define. Subclasses decide how to honour it.
        /// </summary>
        public bool NoAddSoftware
        {
            get { return _noAddSoftware; }
            set { _noAddSoftware = value; }
        }

        public abstract void Define();

        /// <summary>
        /// Identity is the Name alone, so requirements with equal names but different settings are
        /// treated as equal.
        /// </summary>
        public bool Equals(ProductRequirement other)
        {
            return (Name == other.Name);
        }
    }
}

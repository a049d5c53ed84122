// Small working replacement of System.Windows.Interactivity (not served by any registry here):
// only the Behavior<T> members the program uses (AssociatedObject, OnAttached, OnDetaching).
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>A behaviour attached to one dependency object.</summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        /// <summary>Attaches the behaviour to the object and calls OnAttached.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached.");
            AssociatedObject = (T) dependencyObject;
            OnAttached();
        }

        /// <summary>Calls OnDetaching and releases the object.</summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}

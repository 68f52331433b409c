/*
 * Base for view models that tell bindings of changed properties; the attribute marks such
 * raising methods for code analysis.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelreRen.Notify
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyRaised([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace BelreRen.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}

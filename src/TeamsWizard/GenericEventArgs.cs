using System;

namespace TeamsWizard
{
    /// <summary>
    /// Carries one value of any type to an event's handlers. Data is set only at construction.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

/*
 * Generic event argument that carries one value of any type, set once at construction and exposed
 * read-only.
 */
namespace Calabash.Plugin.ConsoleApp
{
    using System;

    public class EventArgs<T> : EventArgs
    {
        private readonly T data;

        public EventArgs(T data)
        {
            this.data = data;
        }

        public T Data
        {
            get
            {
                return this.data;
            }
        }
    }
}

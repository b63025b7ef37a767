/*
 * Base for a chain of handlers that pass one context along. Start runs Handle and moves on to the
 * successor only when Handle returns true, so any handler returning false ends the chain.
 */
using System;

namespace QualeZo.Utils
{
    public abstract class ChainOfResponsibility<T>
    {
        protected ChainOfResponsibility<T>? successor;

        public abstract bool Handle(T context);

        public virtual void Start(T context)
        {
            if (Handle(context))
            {
                successor?.Start(context);
            }
        }

        /// <summary>
        /// Returns the new successor, so links can be set as a.SetSuccessor(b).SetSuccessor(c).
        /// </summary>
        public ChainOfResponsibility<T> SetSuccessor(ChainOfResponsibility<T>? successor)
        {
            if (successor == this)
            {
                throw new ArgumentException("Cannot set self as successor");
            }

            this.successor = successor;
            return successor;
        }
    }
}

/*
 * Base for messenger messages that pair a store event type with the affected entities; subclasses
 * supply the sender through the protected constructor.
 */
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;

namespace MDSS_Project
{
    public abstract class StoreEventMessage<TEntity> : MvxMessage
    {
        public StoreEventType Event { get; set; }

        public IEnumerable<TEntity> Data { get; set; }

        protected StoreEventMessage(object sender) : base(sender)
        {
        }
    }
}

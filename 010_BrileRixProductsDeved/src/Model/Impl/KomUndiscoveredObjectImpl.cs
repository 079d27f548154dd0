/*
 * Base for placeholder model objects that carry only an id, a display name and a list of text
 * messages; subclasses choose the id and name they pass in.
 */
using System;

using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;

namespace BrileRix.Products.Deved.Model.Impl
{
    [System.Serializable]
    public abstract class KomUndiscoveredObjectImpl : OmObjectImpl, KomUndiscoveredObject
    {
        private String _id = null;
        private String _name = null;
        private IJList _messages = null;

        protected internal KomUndiscoveredObjectImpl(String id, String name)
        {
            // Runs before the assignments, so the message list exists from construction on and
            // AddMessage and ClearMessages always find a list.
            _AP_Init();
            _id = id;
            _name = name;
        }

        public override String GetFullName()
        {
            return _name;
        }

        public override String GetId()
        {
            return _id;
        }

        public virtual IJList GetMessages()
        {
            // Hands out a new JArrayList built from the messages rather than the field itself.
            return new JArrayList(_messages);
        }

        public virtual void AddMessage(String msg)
        {
            _messages.Add(msg);
        }

        protected internal virtual void ClearMessages()
        {
            _messages.Clear();
        }

        private void _AP_Init()
        {
            _id = null;
            _name = null;
            _messages = new JArrayList();
        }
    }
}

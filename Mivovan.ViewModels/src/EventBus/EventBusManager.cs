/*
 * Dispatches messages to subscribers registered per message type, holding them through weak
 * references so that subscribing does not keep them alive. Subscribe and Unsubscribe edit the set
 * for the type argument. Send delivers to the set keyed by the message's exact runtime type and
 * prunes dead references on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.ViewModels.EventBus
{
    public class EventBusManager : IEventBusManager
    {
        private readonly ILogger _logger;

        readonly Dictionary<Type, HashSet<WeakReference>> _actions =
                new Dictionary<Type, HashSet<WeakReference>>();

        public EventBusManager(ILogger logger)
        {
            _logger = logger;
        }

        public void Subscribe<T>(IEventBusSubscriber subscriber)
        {
            if (!_actions.ContainsKey(typeof(T)))
            {
                _actions[typeof(T)] = new HashSet<WeakReference>();
            }

            // WeakReference compares by reference, so subscribing the same object twice adds two
            // entries and it then receives each message twice.
            _actions[typeof(T)].Add(new WeakReference(subscriber));
        }

        public void Unsubscribe<T>(IEventBusSubscriber subscriber)
        {
            if (!_actions.ContainsKey(typeof(T))) return;
            _actions[typeof(T)].RemoveWhere(i => (!i.IsAlive || ((i.Target as IEventBusSubscriber)) == subscriber));
        }

        public void Send(object message)
        {
            // Lookup uses the exact runtime type: a CreateNotesCfi message does not reach
            // subscribers of CFICreatedMessage.
            if (!_actions.ContainsKey(message.GetType()))
            {
                return;
            }
            IList<WeakReference> deleteKeys = new List<WeakReference>();

            // Iterates a copy so handlers may subscribe or unsubscribe during dispatch; a throwing
            // subscriber is logged and the rest still receive the message.
            foreach (var reference in _actions[message.GetType()].ToList())
            {
                if (reference.IsAlive)
                {
                    try
                    {
                        (reference.Target as IEventBusSubscriber)?.MessageReceived(message);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"{nameof(EventBusManager)}.{nameof(Send)}({message})");
                    }
                }
                else
                {
                    deleteKeys.Add(reference);
                }
            }

            foreach (var reference in deleteKeys)
            {
                _actions[message.GetType()].Remove(reference);
            }
        }
    }
}

/*
 * Keeps one shared value per lockable property across a set of registered target objects.
 * AddTarget scans a target's public properties for LockablePropertyAttribute and records which
 * boolean lock-flag property belongs to each one. It then writes any values already locked onto
 * the new target and listens weakly for its PropertyChanged. Lock and Unlock push values and lock
 * flags to every member through reflection. PropertyChanged copies an edit of a locked property to
 * the other members. Both paths set HasChanges, which the owning service reads to decide when to
 * save.
 */
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Wpf.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MiveLia.Modules.PropertiesTool.Services
{
    class LockablePropertyGroup
    {
        /// <summary>
        /// Members are held weakly, so registration does not keep a target alive; the stored value
        /// is unused and always null.
        /// </summary>
        readonly ConditionalWeakTable<object, object?> _members;
        /// <summary>
        /// Maps a lockable property name to the name of its lock-flag property; TryAdd keeps the
        /// first mapping seen for a name. It is filled only by AddTarget, so Lock and Unlock ignore
        /// names until a target carrying them has been registered.
        /// </summary>
        readonly Dictionary<string, string> _propertyNames;
        PropertiesService? _service;
        /// <summary>
        /// Keyed by property name alone; PropertiesService can fill it from settings before any
        /// target exists.
        /// </summary>
        public ConcurrentDictionary<string, object?> LockedValues { get; }
        public bool HasChanges { get; set; } // True if changes were made since since loading/last save

        public LockablePropertyGroup(PropertiesService service)
        {
            _service = service;
            _members = new ConditionalWeakTable<object, object?>();
            _propertyNames = new Dictionary<string, string>();
            LockedValues = new ConcurrentDictionary<string, object?>();
        }

        public void AddTarget(object target)
        {
            DispatcherHelper.Invoke(() =>
            {

                foreach (var property in target.GetType().GetProperties())
                {
                    var lockedName = property.GetCustomAttribute<LockablePropertyAttribute>()?.LockedPropertyName;
                    if (lockedName is not null)
                    {
                        // Restore locked value
                        if (LockedValues.TryGetValue(property.Name, out var value))
                        {
                            // Each target gets its own clone, so a Freezable or ICloneable value
                            // is not shared between targets.
                            SetProperty(target, property.Name, Clone(value));
                            SetProperty(target, lockedName, true);
                        }

                        _propertyNames.TryAdd(property.Name, lockedName);
                    }
                }

                _members.TryAdd(target, null);

                if (target is INotifyPropertyChanged inpc)
                {
                    // Goes through the weak event manager; an empty property name subscribes to
                    // changes of every property.
                    PropertyChangedEventManager.AddHandler(inpc, PropertyChanged, string.Empty);
                }
            });
        }

        public bool RemoveTarget(object target)
        {
            // Only a target that was registered has its handler removed; otherwise false is
            // returned.
            if (_members.Remove(target))
            {
                if (target is INotifyPropertyChanged inpc)
                {
                    PropertyChangedEventManager.RemoveHandler(inpc, PropertyChanged, string.Empty);
                }

                return true;
            }

            return false;
        }

        public void Lock(string propertyName, object? value)
        {
            if (!_propertyNames.TryGetValue(propertyName, out var lockName))
            {
                return;
            }

            // HasChanges is set only when a name becomes newly locked, not when an already locked
            // name gets a new value.
            if (!LockedValues.ContainsKey(propertyName))
            {
                HasChanges = true;
            }

            LockedValues[propertyName] = value;

            // Every member receives the value before any member has its lock flag set.
            foreach (var item in _members)
            {
                SetProperty(item.Key, propertyName, Clone(value));
            }

            foreach (var item in _members)
            {
                SetProperty(item.Key, lockName, true);
            }
        }

        public void Unlock(string propertyName)
        {
            if (!_propertyNames.TryGetValue(propertyName, out var lockName))
            {
                return;
            }

            // HasChanges is set only if the name was actually locked.
            if (LockedValues.Remove(propertyName, out var value))
            {
                HasChanges = true;
            }

            foreach (var item in _members)
            {
                SetProperty(item.Key, lockName, false);
            }

            foreach (var item in _members)
            {
                // Each target's own current value is replaced with a copy of itself. This matters
                // because PropertyChanged propagation does not clone, so a single instance can end
                // up shared, and this step splits it again.
                var currentValue = GetProperty(item.Key, propertyName);
                SetProperty(item.Key, propertyName, Clone(currentValue));
            }
        }

        /// <summary>
        /// Freezable is tested first, and CloneCurrentValue copies the current value. Other
        /// ICloneable values use Clone. Anything else, such as value types, strings and null, is
        /// returned as is.
        /// </summary>
        public static object? Clone(object? value) => value switch
        {
            Freezable item => item.CloneCurrentValue(),
            ICloneable item => item.Clone(),
            _ => value
        };

        private void PropertyChanged(object? source, PropertyChangedEventArgs e)
        {
            string? propertyName = e.PropertyName;
            if (propertyName is null || !_propertyNames.TryGetValue(propertyName, out var lockName))
            {
                return;
            }

            if (LockedValues.ContainsKey(propertyName))
            {
                // Reads the new value back from the object that raised the event and makes it the
                // stored locked value.
                var value = GetProperty(source!, propertyName);
                LockedValues[propertyName] = value;

                foreach (var item in _members)
                {
                    // The source already holds the value, so it is skipped.
                    if (item.Key != source)
                    {
                        // The same instance is assigned to every other member without cloning.
                        SetProperty(item.Key, propertyName, value);
                    }
                }

                HasChanges = true;
            }
        }

        private void SetProperty(object target, string propertyName, object? value)
        {
            // A property name the target's type lacks is ignored through the null-conditional
            // call.
            target.GetType().GetProperty(propertyName)?.SetValue(target, value);
        }

        private object? GetProperty(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName)?.GetValue(target);
        }
    }
}

/*
 * Records a receiver's settings into a control object's state table and applies requested changes
 * back onto the receiver through reflection, keeping a snapshot so the settings can be restored.
 * LoadProperties builds, once, a dictionary from context keys (class name plus property name) to
 * the value-type properties of Receiver, ReceiverChannel, Filter and Accumulation. SetCurrentState
 * fills in channel and instance names on those keys to list current values for two channels,
 * converting known enums through SafeTypeConverter. ApplyNewState parses each key in
 * NewStateTable, snapshots the settings on the first entry, and sets matching properties or custom
 * filter taps. RestoreState copies the snapshot back and marks changed filters for refresh.
 * ApplyNewState uses the dictionary that only SetCurrentState loads, so SetCurrentState has to be
 * called first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.IQPairs;

namespace HADS
{
    public class HardbopControl : LogicalMeasHW
    {
        /// <summary>
        /// Keys are created with only class and property names; SetCurrentState then overwrites
        /// Channel and InstanceName on these same key objects.
        /// </summary>
        private Dictionary<FeldsparHardbopContext, PropertyInfo> m_propertyDictionary;
        /// <summary>
        /// Snapshot of settings taken before the first applied change; null means there is nothing
        /// to restore.
        /// </summary>
        private ReceiverSettings m_PhysicsSettings;
        private bool m_InputFilterChanged;
        private bool m_ChannelFilterChanged;

        public HardbopControl()
        {
            m_InputFilterChanged = false;
            m_ChannelFilterChanged = false;
        }
        /// <summary>
        /// Left empty; every method instead receives its receiver or wrapper as an argument.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// Both tables are cleared first, so the current-state table holds only this call's values.
        /// </summary>
        public void SetCurrentState(FeldsparHardbopControl control, Receiver receiver)
        {
            LoadProperties();
            control.ClearCurrentState();
            control.ClearNewState();

            // Channels 0 and 1 are hard-coded, so receiver.Channels must hold at least two
            // entries.
            for (int chan = 0; chan < 2; chan++)
            {
                foreach (KeyValuePair<FeldsparHardbopContext, PropertyInfo> entry in m_propertyDictionary)
                {
                    // Channel and InstanceName are set on the shared key just before ToString is
                    // taken for each added entry.
                    entry.Key.Channel = chan;
                    if (string.Equals(entry.Key.ClassName,"Receiver"))
                    {
                        entry.Key.InstanceName = "";
                        control.CurrentStateTable.Add(entry.Key.ToString(), SafeTypeConverter(entry.Value.GetValue(receiver, null)));
                    }
                    else if (string.Equals(entry.Key.ClassName,"ReceiverChannel"))
                    {
                        entry.Key.InstanceName = "";
                        control.CurrentStateTable.Add(entry.Key.ToString(), SafeTypeConverter(entry.Value.GetValue(receiver.Channels[chan], null)));
                    }
                    else if (string.Equals(entry.Key.ClassName,"Filter"))
                    {
                        // Filter properties are read twice, once from the input filter and once
                        // from the channel filter, under different instance names.
                        entry.Key.InstanceName = "InputFilter";
                        control.CurrentStateTable.Add(entry.Key.ToString(), SafeTypeConverter(entry.Value.GetValue(receiver.Channels[chan].InputFilter, null)));
                        entry.Key.InstanceName = "ChannelFilter";
                        control.CurrentStateTable.Add(entry.Key.ToString(), SafeTypeConverter(entry.Value.GetValue(receiver.Channels[chan].ChannelFilter, null)));
                    }
                    else if (string.Equals(entry.Key.ClassName,"Accumulation"))
                    {
                        entry.Key.InstanceName = "";
                        control.CurrentStateTable.Add(entry.Key.ToString(), SafeTypeConverter(entry.Value.GetValue(receiver.Channels[chan].Accumulation, null)));
                    }
                }
            }
        }

        public void ApplyNewState(FeldsparHardbopControl control, Receiver receiver)
        {
            System.Collections.IDictionaryEnumerator newStateEnumerator =
                control.NewStateTable.GetEnumerator();

            while (newStateEnumerator.MoveNext())
            {
                // Each string key is parsed back into a context for lookup and dispatch.
                FeldsparHardbopContext context =
                    new FeldsparHardbopContext(newStateEnumerator.Key as string);

                // Taken only once, on the first entry, and kept across later ApplyNewState calls
                // until RestoreState clears it. An empty table takes no snapshot.
                if (m_PhysicsSettings == null)
                {
                    m_PhysicsSettings = new ReceiverSettings(receiver.Channels[0].InputSampleRate);
                    ReceiverSettings.Copy(receiver, m_PhysicsSettings);
                }

                if (context.IsProperty)
                {
                    PropertyInfo prop;
                    // Keys with no matching registered property are skipped without error.
                    // SetValue needs the value to fit the property type.
                    if (m_propertyDictionary.TryGetValue(context, out prop))
                    {
                        if (string.Equals(context.ClassName,"Receiver"))
                        {
                            prop.SetValue(receiver, newStateEnumerator.Value, null);
                        }
                        else if (string.Equals(context.ClassName,"ReceiverChannel"))
                        {
                            prop.SetValue(receiver.Channels[context.Channel], newStateEnumerator.Value, null);
                        }
                        else if (string.Equals(context.ClassName,"Filter"))
                        {
                            // Filter entries with any other instance name are ignored.
                            if (string.Equals(context.InstanceName,"InputFilter"))
                            {
                                // The flag is set before SetValue, so it stays set even if the
                                // assignment throws.
                                m_InputFilterChanged = true;
                                prop.SetValue(receiver.Channels[context.Channel].InputFilter, newStateEnumerator.Value, null);
                            }
                            else if (string.Equals(context.InstanceName,"ChannelFilter"))
                            {
                                m_ChannelFilterChanged = true;
                                prop.SetValue(receiver.Channels[context.Channel].ChannelFilter, newStateEnumerator.Value, null);
                            }
                        }
                        else if (string.Equals(context.ClassName,"Accumulation"))
                        {
                            prop.SetValue(receiver.Channels[context.Channel].Accumulation, newStateEnumerator.Value, null);
                        }
                    }
                }
                else if (string.Equals(context.PropertyName, "SetCustomFilterTaps"))
                {
                    // The catch also swallows a failed cast of the value to double[]. The change
                    // flag is set before the call, so it remains set even when the taps are
                    // dropped.
                    try
                    {
                        if (string.Equals(context.InstanceName, "InputFilter"))
                        {
                            m_InputFilterChanged = true;
                            receiver.Channels[context.Channel].InputFilter.SetCustomFilterTaps((double[])newStateEnumerator.Value);
                        }
                        else if (string.Equals(context.InstanceName, "ChannelFilter"))
                        {
                            m_ChannelFilterChanged = true;
                            receiver.Channels[context.Channel].ChannelFilter.SetCustomFilterTaps((double[])newStateEnumerator.Value);
                        }
                    }
                    catch
                    {
                        // The filter may not be a custom filter; in that case the taps are ignored.
                    }
                }
            }

            // When DoApply is false, the new values are set on the receiver object but Apply is
            // not called.
            if (control.DoApply)
            {
                receiver.Apply();
            }
        }

        /// <summary>
        /// Restores into receiverWrapper.ReceiverApi, and the snapshot is cleared so that the next
        /// ApplyNewState takes a fresh one.
        /// </summary>
        public void RestoreState(ReceiverApiWrapper receiverWrapper)
        {
            if (m_PhysicsSettings != null)
            {
                ReceiverSettings.Copy(m_PhysicsSettings, receiverWrapper.ReceiverApi);
                receiverWrapper.ReceiverApi.Apply();
                m_PhysicsSettings = null;
            }

            if (m_InputFilterChanged)
            {
                // Marks the wrapper's correction filter as stale after any input-filter change.
                receiverWrapper.CorrectionFilterStale = true;
                m_InputFilterChanged = false;
            }

            if (m_ChannelFilterChanged)
            {
                // Both channels' filters are invalidated, whichever channel was changed.
                receiverWrapper.ChannelFilters(0).Invalidate();
                receiverWrapper.ChannelFilters(1).Invalidate();
            }
        }

        /// <summary>
        /// Builds the dictionary only on first use; later calls reuse it.
        /// </summary>
        private void LoadProperties()
        {
            if (m_propertyDictionary == null)
            {
                m_propertyDictionary = new Dictionary<FeldsparHardbopContext, PropertyInfo>();
                LoadTypeProperties(typeof(Receiver));
                LoadTypeProperties(typeof(Agilent.CommonBaseband.HWControl.ReceiverChannel));
                LoadTypeProperties(typeof(Filter));
                LoadTypeProperties(typeof(Accumulation));
            }
        }

        /// <summary>
        /// Registers only value-type properties, such as numbers, bools and enums; other property
        /// types are traced and skipped. ClassName comes from the type's Name, which gives the
        /// strings the other methods compare against.
        /// </summary>
        private void LoadTypeProperties(Type typePointer)
        {
            if (typePointer != null)
            {
                PropertyInfo[] properties = typePointer.GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    Type type = properties[i].PropertyType;

                    if (type.IsValueType)
                    {
                        FeldsparHardbopContext context = new FeldsparHardbopContext();
                        context.State = FeldsparHardbopContext.StateType.property;
                        context.ClassName = typePointer.Name;
                        context.PropertyName = properties[i].Name;
                        m_propertyDictionary.Add(context, properties[i]);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Skipping property {0}", properties[i].Name));
                    }
                }
            }
        }

        /// <summary>
        /// Maps known receiver enum values to the matching Feldspar types; the first match returns,
        /// and any other value comes back unchanged. Each mapping uses an assignment without a
        /// cast, except MuxConnections, which uses an explicit cast.
        /// </summary>
        private object SafeTypeConverter(object input)
        {
            object output = input;

            if (input is ReceiverChannel.DataSelection)
            {
                ReceiverChannel.DataSelection enumInput = (ReceiverChannel.DataSelection)input;
                FeldsparReceiverChannel.FeldsparDataSelectionEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is ReceiverChannel.DataTypes)
            {
                ReceiverChannel.DataTypes enumInput = (ReceiverChannel.DataTypes)input;
                FeldsparReceiverChannel.FeldsparDataTypesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is ReceiverChannel.DataSizes)
            {
                ReceiverChannel.DataSizes enumInput = (ReceiverChannel.DataSizes)input;
                FeldsparReceiverChannel.FeldsparDataSizesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is TriggerSlopes)
            {
                TriggerSlopes enumInput = (TriggerSlopes)input;
                FeldsparReceiverChannel.FeldsparTriggerSlopesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is ReceiverChannel.TriggerSources)
            {
                ReceiverChannel.TriggerSources enumInput = (ReceiverChannel.TriggerSources)input;
                FeldsparReceiverChannel.FeldsparTriggerSourcesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is ReceiverChannel.TriggerModes)
            {
                ReceiverChannel.TriggerModes enumInput = (ReceiverChannel.TriggerModes)input;
                FeldsparReceiverChannel.FeldsparTriggerModesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is Filter.FilterModes)
            {
                Filter.FilterModes enumInput = (Filter.FilterModes)input;
                FeldsparFilter.FeldsparFilterModeEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is Filter.FilterShapes)
            {
                Filter.FilterShapes enumInput = (Filter.FilterShapes)input;
                FeldsparFilter.FeldsparFilterShapeEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is AccumulationModes)
            {
                AccumulationModes enumInput = (AccumulationModes)input;
                FeldsparAccumulation.FeldsparAccumulationModeEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is MuxConnections)
            {
                MuxConnections enumInput = (MuxConnections)input;
                FeldsparHardbopStateHolder.FeldsparMuxConnectionsEnum enumOutput = (FeldsparHardbopStateHolder.FeldsparMuxConnectionsEnum)enumInput;
                return enumOutput;
            }
            if (input is ReceiverOptions)
            {
                ReceiverOptions enumInput = (ReceiverOptions)input;
                FeldsparHardbopStateHolder.FeldsparReceiverOptionsEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is SyncModes)
            {
                SyncModes enumInput = (SyncModes)input;
                FeldsparHardbopStateHolder.FeldsparSyncModesEnum enumOutput = enumInput;
                return enumOutput;
            }
            if (input is SyncScopes)
            {
                SyncScopes enumInput = (SyncScopes)input;
                FeldsparHardbopStateHolder.FeldsparSyncScopesEnum enumOutput = enumInput;
                return enumOutput;
            }

            return output;
        }

        /// <summary>
        /// Pairs a context with its PropertyInfo; both are fixed at construction and exposed
        /// read-only.
        /// </summary>
        private class PropertyTableEntry
        {
            private FeldsparHardbopContext m_context;
            private PropertyInfo m_property;

            public PropertyTableEntry(FeldsparHardbopContext contextIn, PropertyInfo propIn)
            {
                m_context = contextIn;
                m_property = propIn;
            }

            public FeldsparHardbopContext Context
            {
                get { return m_context; }
            }

            public PropertyInfo Property
            {
                get { return m_property; }
            }
        }
    }
}

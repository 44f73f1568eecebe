/*
 * Defines a serializer abstraction with a process-wide creation hook, a BinaryFormatter
 * implementation working on streams or byte arrays, and a settings object. Handlers subscribe to a
 * static event, and a serializer passes itself to them when its InstanceCreated is called.
 * BinSerial builds a new formatter on every call, so calls share no formatter state. The
 * parameters start from constructor defaults, and FixValues reconciles conflicting flags.
 */
namespace ZLib
{
    using System;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;

    public abstract class BaseSerial
    {
        /// <summary>
        /// Backing delegate for the static event, shared by every BaseSerial subtype.
        /// </summary>
        private static Action<BaseSerial> serializerInstanceCreated;
        public static event Action<BaseSerial> SerializerInstanceCreated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: combine onto a snapshot, then swap only if the field still holds
                // that snapshot; if another thread changed it, retry with the value it stored.
                Action<BaseSerial> action1 = serializerInstanceCreated;
                Action<BaseSerial> action2;
                do
                {
                    action2 = action1;
                    Action<BaseSerial> action3 = (Action<BaseSerial>)System.Delegate.Combine(action2, value);
                    action1 = System.Threading.Interlocked.CompareExchange(ref serializerInstanceCreated, action3, action2);
                } while ((object)action1 != action2);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list as it was.
                Action<BaseSerial> action1 = serializerInstanceCreated;
                Action<BaseSerial> action2;
                do
                {
                    action2 = action1;
                    Action<BaseSerial> action3 = (Action<BaseSerial>)System.Delegate.Remove(action2, value);
                    action1 = System.Threading.Interlocked.CompareExchange(ref serializerInstanceCreated, action3, action2);
                } while ((object)action1 != action2);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InstanceCreated()
        {
            // With no subscribers the field is null, so the method returns without notifying.
            if (serializerInstanceCreated == null)
                return;

            serializerInstanceCreated(this);
        }
        #region [  abstract  ]

        #region [ Deserialize ]
        /// <summary>
        /// Subclasses read one serialized object graph, either from a stream or from a complete
        /// byte array.
        /// </summary>
        public abstract object Deserialize(Stream s);
        public abstract object Deserialize(byte[] data);
        #endregion

        #region [ Serialize ]
        public abstract void Seriaize(object graph, Stream s);
        public abstract byte[] Seriaize(object graph);
        #endregion
        #endregion
    }

    public class BinSerial : BaseSerial
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Deserialize(Stream s)
        {
            BinaryFormatter formater = new BinaryFormatter();
            return formater.Deserialize(s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Deserialize(byte[] data)
        {
            // The stream covers the whole array, so the data must begin with the serialized graph
            // at index zero.
            MemoryStream memoryStream = new MemoryStream(data);
            BinaryFormatter formater = new BinaryFormatter();
            return formater.Deserialize(memoryStream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Seriaize(object graph, Stream s)
        {
            BinaryFormatter formater = new BinaryFormatter();
            // Writes starting at the stream's current position.
            formater.Serialize(s, graph);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte[] Seriaize(object graph)
        {
            // Serializes into a growable in-memory stream and returns a copy of its contents as a
            // new array.
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter formater = new BinaryFormatter();
            formater.Serialize(memoryStream, graph);
            memoryStream.Position = 0;
            return memoryStream.ToArray();
        }
    }

    public sealed class BJSONParameters
    {
        public bool UseOptimizedDatasetSchema;
        public bool ShowReadOnlyProperties;
        public bool UsingGlobalTypes;
        public bool UseUnicodeStrings;
        public bool SerializeNulls;
        public bool UseExtensions;
        public bool EnableAnonymousTypes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FixValues()
        {
            // Only turns UsingGlobalTypes off; with the defaults (both true), nothing changes.
            if (UseExtensions == false) // disable conflicting params
                UsingGlobalTypes = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BJSONParameters()
        {
            // Defaults: four flags on (dataset schema, global types, Unicode strings, extensions),
            // three off.
            UseOptimizedDatasetSchema = true;
            ShowReadOnlyProperties = false;
            UsingGlobalTypes = true;
            UseUnicodeStrings = true;
            SerializeNulls = false;
            UseExtensions = true;
            EnableAnonymousTypes = false;
        }
    }
}

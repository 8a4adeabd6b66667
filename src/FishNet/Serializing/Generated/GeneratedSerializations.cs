/*
 * Registers a network writer and reader for InteractionController in FishNet's generic serializer
 * tables, so a value of that type is sent as a reference to a network behaviour rather than as its
 * fields. Registration runs automatically at startup through RuntimeInitializeOnLoadMethod hooks;
 * the delta writer and reader classes register nothing.
 */
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Serializing.Helping;
using FishNet.Broadcast;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;
using FishNet.Utility.Template;


namespace FishNet.Serializing.Generated
{
    public static class GeneratedWriters___Internal
    {
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
            // Once set, any generic write of an InteractionController goes through the method
            // below.
            GenericWriter<global::InteractionController>.SetWrite(WriteInteractionController);
        }

        public static void WriteInteractionController(this Writer writer, global::InteractionController value) { writer.WriteNetworkBehaviour(value); }
    }
    
    
    public static class GeneratedReaders___Internal
    {
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
            GenericReader<global::InteractionController>.SetRead(ReadInteractionController);
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the referenced behaviour is another
        /// type; a null reference passes through as null.
        /// </summary>
        public static global::InteractionController ReadInteractionController(Reader reader) { return (global::InteractionController)reader.ReadNetworkBehaviour(); }
    }
}
namespace FishNet.Serializing
{
    public static class Generated_DeltaWriters
    {
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void InitializeSerializers()
        {
        }
    }
    
    public static class Generated_DeltaReaders
    {
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void InitializeSerializers()
        {
        }
    }
}

/*
 * Serialization binder that resolves each type a stream names and lets deserialization continue
 * only for the exact types given; any other type, or one that cannot be resolved, throws
 * SerializationException and ends the read.
 */
using System;
using System.Runtime.Serialization;

namespace Alvolia
{
    internal sealed class AllowedTypesBinder : SerializationBinder
    {
        private readonly Type[] _allowed;

        public AllowedTypesBinder(params Type[] allowed)
        {
            _allowed = allowed;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && Array.IndexOf(_allowed, type) >= 0)
                return type;
            throw new SerializationException(typeName);
        }
    }
}

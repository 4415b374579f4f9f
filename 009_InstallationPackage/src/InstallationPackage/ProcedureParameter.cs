using System;
using System.Data;
using System.Data.OleDb;

namespace InstallationPackage
{
    /// <summary>   A procedure parameter. </summary>
    public class ProcedureParameter
    {
        /// <summary>   Constructor. </summary>
        ///
        /// <param name="name">         The name. </param>
        /// <param name="type">         The type. </param>
        /// <param name="size">         The size. </param>
        /// <param name="direction">    The direction. </param>
        /// <param name="value">        The value. </param>
        public ProcedureParameter(string name, ParameterType type, int size, ParameterDirection direction, object value)
        {
            Name = name;
            Type = type;
            Size = size;
            Direction = direction;
            Value = value;
        }

        /// <summary>   The name. </summary>
        public readonly string Name;

        /// <summary>   The type. </summary>
        public readonly ParameterType Type;

        /// <summary>   The size. </summary>
        public readonly int Size;

        /// <summary>   The value. </summary>
        public object Value;

        /// <summary>   The direction. </summary>
        public readonly ParameterDirection Direction;
    }
}

using System;

namespace aspNetMime.Tnef
{
	/// <summary>
	///	Class which is used as Value type for MapiProperties that are of MultiValue type of MAPI properties.
	/// </summary>
	[Serializable]
	[System.CLSCompliant(true)]
	public class MapiMultiValue
	{
        /// <summary>
        /// Never assigned beyond its initial empty value in this class.
        /// </summary>
        private static Guid defaultGuid = Guid.Empty;

		/// <summary>
		/// Field variable holding the data of this value.
		/// </summary>
		private byte[] _data;
		/// <summary>
		/// Property used for setting and getting data of this MultiValue.
		/// </summary>
		/// <value></value>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

		/// <summary>
		/// Field variable holding the GUID of this value.
		/// </summary>
        private Guid _guid = Guid.Empty;
		
		/// <summary>
		/// Property used for accessing the GUID of this value.
		/// </summary>
		/// <value></value>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

		/// <summary>
		/// Field variable holding the type of this value.
		/// </summary>
		MapiType _type;

		/// <summary>
		/// Property used for accessing the MapiType of this value.
		/// </summary>
		/// <value></value>
        public MapiType Type
        {
            get
            {
                return _type;
            }
        }
		
		/// <summary>
		/// Field variable holding the value itself.
		/// </summary>
		object _value;

		/// <summary>
		/// Property used for accessing the real value of this MAPI value.
		/// </summary>
		/// <value></value>
        public object Value
        {
            get
            {
                return _value;
            }
        }

		/// <summary>
		/// Constructor for the MultiValue MAPI value.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
        public MapiMultiValue( MapiType type, object value )
        {
            _type = type;
            _value = value;
        }
	}
}

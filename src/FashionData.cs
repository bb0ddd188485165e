/*
 * Holds one outfit as sixteen public string fields, one per clothing or accessory slot, with no
 * behaviour of its own; because each field is initialised inline, a freshly created instance
 * already describes an outfit with every slot unset.
 */
namespace xlser
{
    /// <summary> マネキン・セットの1着分. 未設定の部位は ID_SYSTEM_NONE のまま書き出す. </summary>
    class FashionData
    {
        /// <summary>
        /// Fields are plain assignable strings with no checks, so any value put here, including
        /// null or an empty string, is kept exactly as given.
        /// </summary>
        public string skin = "ID_SYSTEM_NONE";
        public string haircolor = "ID_SYSTEM_NONE";
        public string hat = "ID_SYSTEM_NONE";
        public string fronthair = "ID_SYSTEM_NONE";
        public string hair = "ID_SYSTEM_NONE";
        public string face = "ID_SYSTEM_NONE";
        public string tops = "ID_SYSTEM_NONE";
        public string bottoms = "ID_SYSTEM_NONE";
        public string onepiece = "ID_SYSTEM_NONE";
        public string socks = "ID_SYSTEM_NONE";
        public string shoes = "ID_SYSTEM_NONE";
        public string bag = "ID_SYSTEM_NONE";
        public string bangle = "ID_SYSTEM_NONE";
        public string point = "ID_SYSTEM_NONE";
        public string stand = "ID_SYSTEM_NONE";
        public string hook = "ID_SYSTEM_NONE";
    }
}

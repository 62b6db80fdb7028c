using System;

namespace framework_library
{
    /// <summary>a stored procedure's parameter: its name (without @) and value</summary>
    [Serializable]
    public class oDynamicParam
    {
        public string paramDisplayName { get; set; } = "";
        public object paramObject { get; set; }
    }
}

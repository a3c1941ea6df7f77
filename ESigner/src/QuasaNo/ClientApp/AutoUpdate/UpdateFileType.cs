using System.Security.Cryptography;
using System.Text.Json;

namespace QuasaNo.ClientApp.AutoUpdate
{
    /// <summary>
    /// Defines what type of content a file contains for proper update handling
    /// </summary>
    public enum UpdateFileType
    {
        /// <summary>
        /// Executable file
        /// </summary>
        Executable,
        
        /// <summary>
        /// Library file
        /// </summary>
        Library,
        
        /// <summary>
        /// Configuration file
        /// </summary>
        Configuration,
        
        /// <summary>
        /// Resource file
        /// </summary>
        Resource,
        
        /// <summary>
        /// Other file type
        /// </summary>
        Other
    }
}

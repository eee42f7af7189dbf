namespace Mivovan.Core.Models
{
    /// <summary>
    /// Для дебаг-целей
    /// </summary>
    public class DebugSettingsEntity
    {
        /// <summary>
        /// Использовать API стенда по умолчанию или пользовательский URL
        /// </summary>
        public bool UseAPIUrl { get; set; }
        /// <summary>
        /// Порт к API
        /// </summary>
        public string APIPort { get; set; } = string.Empty;
        /// <summary>
        /// URL к API
        /// </summary>
        public string APIUrl { get; set; } = "https://media.publisher.example";

    }
}

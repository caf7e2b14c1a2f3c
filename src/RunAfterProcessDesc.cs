namespace InstInterface
{
    /// <summary>
    /// Описание процесса, запускаемого после окончания установки
    /// </summary>
    public class RunAfterProcessDesc
    {
        /// <summary>
        /// Название файла процесса
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Путь к файлу процесса
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Запускать ли процесс после окончания установки
        /// </summary>
        public bool Checked { get; set; }
    }
}

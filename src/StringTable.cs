using System.Collections.Generic;

namespace InstInterface
{
    /// <summary>
    /// Таблица строк: текст по его смещению в блоке строк.
    /// </summary>
    internal static class StringTable
    {
        private static readonly Dictionary<int, string> texts = new Dictionary<int, string>
        {
            { 4960, "\\{0}" },
            { 4972, "\\" },
            { 4978, "Подготовка к установке..." },
            { 5032, "Выполнение действия: {0}." },
            { 5086, "Действие {0} выполнено, итог {1}" },
            { 5154, "Отмена установки" },
            { 5190, "Ошибка в действии {0}. " },
            { 5240, "Ошибка в установке: " },
            { 5284, "Завершение работы.." },
            { 5326, "Завершающие действия не завершились." },
            { 5402, "Сбой при завершении работы: " },
            { 5462, "Завершающие действия: OK" },
            { 5514, "Установка завершена!..." },
            { 5564, "Откат действия {0} начат..." },
            { 5622, "Ошибка при откате действия, детали: " },
            { 5698, "Откат установки готов" },
            { 5744, "Удаление программных файлов: " },
            { 5806, "{0}\\{1}\\{2} {3}" },
            { 5840, "Папка программы была успешно удалена" },
            { 5916, "Не удалось удалить папку продукта: " },
            { 5990, "Удаление данных юзера: " },
            { 6040, "Данные продукта: " },
            { 6078, "Папка данных пользователя удалена" },
            { 6148, "Не удалось удалить папку данных пользователя: " },
            { 7052, "Requirement definition\t" },
            { 7102, " is \t" },
            { 9448, "Windows Vista or newer is required" },
            { 9520, "This version of the product can not be installed on Windows XP." },
            { 9650, "To install it on Windows XP, please use the product version {0} or earlier" },
            { 9802, "Windows Management Instrumentation service available" },
            { 9910, "Win32_BIOS" },
            { 9934, "SELECT * FROM " },
            { 9966, "Backup files" },
            { 9994, "{0}: folder not found, so it was not backed up: {1}" },
            { 10100, "{0}: the file was not backed up, error: {1}" },
            { 10190, "Backing up..." },
            { 10220, "Error in action: " },
            { 10258, "The files could not be backed up, because: " },
            { 10348, "Backup is completed." },
            { 10392, "Restoring backup" },
            { 10428, "Backup is restored." },
        };

        internal static string GetString(int id)
        {
            return texts[id];
        }
    }
}

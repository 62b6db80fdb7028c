namespace framework_library
{
    public static partial class utils
    {
        /// <summary>
        /// the module numbers the task controls file their attachments and notes under (moduleId of pal_Attachment and pal_Note):
        /// the same numbers controls_module_task writes (19 a task's history row, 17 a note), so that both task pages see one task's files
        /// </summary>
        public enum modules { Note = 17, Task = 19 }
    }
}

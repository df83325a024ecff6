/*
 * Carries a stored template's bytes with the three enum values that classify it; only
 * ArticulDisplay is derived, looked up through DocumentTemplatesModel on each read so that it
 * follows changes to Articul.
 */
using DaltaNia.Model;

namespace DaltaNia.Data
{
    /// <summary>
    /// Шаблон печатного документа: файл шаблона с его артикулом, областью и типом файла.
    /// </summary>
    public class DocumentTemplates
    {
        private int id;
        private string description;
        private DocumentTemplatesArticul articul;
        private DocumentTemplatesScope scope;
        /// <summary>
        /// The array reference is kept as passed, not copied, so later writes to the caller's array
        /// show up in FileData and the reverse.
        /// </summary>
        private byte[] fileData;
        private DocumentTemplatesFileType fileType;

        public int ID { get { return id; } set { id = value; } }

        public string Description { get { return description; } set { description = value; } }

        public DocumentTemplatesArticul Articul { get { return articul; } set { articul = value; } }

        public DocumentTemplatesScope Scope { get { return scope; } set { scope = value; } }

        /// <summary>
        /// Содержимое файла шаблона
        /// </summary>
        public byte[] FileData { get { return fileData; } set { fileData = value; } }

        public DocumentTemplatesFileType FileType { get { return fileType; } set { fileType = value; } }

        /// <summary>
        /// Название артикула для показа пользователю
        /// </summary>
        public string ArticulDisplay
        {
            get { return DocumentTemplatesModel.GetArticulStrDisplay(Articul); }
        }

        public DocumentTemplates(int id, string description, DocumentTemplatesArticul articul,
            DocumentTemplatesScope scope, byte[] fileData, DocumentTemplatesFileType fileType)
        {
            this.ID = id;
            this.Description = description;
            this.Articul = articul;
            this.Scope = scope;
            // Nothing here rejects a null fileData or an undefined enum value.
            this.FileData = fileData;
            this.FileType = fileType;
        }
    }
}

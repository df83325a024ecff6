namespace DaltaNia.Data
{
    /// <summary>
    /// Готовый документ, построенный по шаблону для объекта ObjectID области Scope.
    /// </summary>
    public class Documents
    {
        private DocumentTemplatesArticul articul;
        private int objectId;
        private DocumentTemplatesScope scope;
        private byte[] fileData;
        private DocumentTemplatesFileType fileType;
        private string name;
        private string description;

        public DocumentTemplatesArticul Articul { get { return articul; } set { articul = value; } }

        /// <summary>
        /// ID объекта, по которому построен документ (0 - для отчётов)
        /// </summary>
        public int ObjectID { get { return objectId; } set { objectId = value; } }

        public DocumentTemplatesScope Scope { get { return scope; } set { scope = value; } }

        /// <summary>
        /// Содержимое файла документа
        /// </summary>
        public byte[] FileData { get { return fileData; } set { fileData = value; } }

        public DocumentTemplatesFileType FileType { get { return fileType; } set { fileType = value; } }

        /// <summary>
        /// Имя документа (имя файла без расширения)
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        public string Description { get { return description; } set { description = value; } }

        public Documents(DocumentTemplatesArticul articul, int objectId, DocumentTemplatesScope scope,
            byte[] fileData, DocumentTemplatesFileType fileType, string name, string description)
        {
            this.Articul = articul;
            this.ObjectID = objectId;
            this.Scope = scope;
            this.FileData = fileData;
            this.FileType = fileType;
            this.Name = name;
            this.Description = description;
        }
    }
}

using System.Collections.Generic;

namespace DaltaNia.Data
{
    /// <summary>
    /// Пользователь системы. Roles и UserInPlace не читаются из строки пользователя:
    /// их заполняет UsersModel по ролям и местам пользователя.
    /// </summary>
    public class User
    {
        private int id;
        private int userId;
        private string login;
        private string displayName;

        /// <summary>
        /// Внутренний ID
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Внешний ID пользователя
        /// </summary>
        public int UserID { get { return userId; } set { userId = value; } }

        public string Login { get { return login; } set { login = value; } }

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        public string DisplayName { get { return displayName; } set { displayName = value; } }

        /// <summary>
        /// Роли пользователя
        /// </summary>
        public List<Role> Roles { get; set; }

        /// <summary>
        /// Привязки пользователя к местам
        /// </summary>
        public List<UserInPlace> UserInPlace { get; set; }

        /// <summary>
        /// Есть ли у пользователя роль с данным артикулом (по заполненному списку Roles)
        /// </summary>
        public bool IsUserInRole(RoleArticul articul)
        {
            return Roles != null && Roles.Exists(p => p.Articul == articul);
        }

        public User(int id, int userId, string login, string displayName)
        {
            this.ID = id;
            this.UserID = userId;
            this.Login = login;
            this.DisplayName = displayName;
        }
    }
}

using DaltaNia.Model;

namespace DaltaNia.Data
{
    /// <summary>
    /// Доп. услуга, привязанная к услуге
    /// </summary>
    public class ExServiceBinding
    {
        public int ID;

        public int ServiceID;

        public ExServiceArticul ExServiceArticul;

        /// <summary>
        /// Считать доп. услугу по тарифу услуги
        /// </summary>
        public bool ComputeByServiceTarif;

        /// <summary>
        /// Скрытая доп. услуга (не показывается клиентам)
        /// </summary>
        public bool IsPrivate;

        /// <summary>
        /// Название доп. услуги для показа пользователю (DisplayMemberPath в AddBill.xaml клиента);
        /// вычисляется ExServiceBindingModel при каждом чтении.
        /// </summary>
        public string Name
        {
            get
            {
                return ExServiceBindingModel.GetExServiceArticulStrDisplay(ExServiceArticul);
            }
        }

        public ExServiceBinding(
int id,
int serviceID,
ExServiceArticul exServiceArticul,
bool computeByServiceTarif,
bool isPrivate
)
        {
            this.ID = id;
            this.ServiceID = serviceID;
            this.ExServiceArticul = exServiceArticul;
            this.ComputeByServiceTarif = computeByServiceTarif;
            this.IsPrivate = isPrivate;
        }

    }
}

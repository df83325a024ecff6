/*
 * Fills a read-only summary panel from one Request. Every text block is set either from the
 * request or to empty, so calling Init again fully replaces what the previous request showed.
 */
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Model;
using DaltaNia.Data;
using DaltaNia;

namespace GalreTor.UserControls.RequestControls
{
    /// <summary>
    /// Interaction logic for RequestDetailsShort.xaml
    /// </summary>
    public partial class RequestDetailsShort : UserControl
    {
        protected Request CurrentRequest;

        public RequestDetailsShort()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing null clears all seventeen fields. The panel can therefore be emptied when
        /// nothing is selected without stale values being left behind.
        /// </summary>
        public void Init(Request rObj)
        {
            if (rObj != null)
            {
                textBlockClientName.Text = rObj.ClientName;
                // Date and time are formatted with the current culture's short patterns and joined
                // with a space.
                textBlockCreateDate.Text = rObj.CreateDate.ToShortDateString() + " " + rObj.CreateDate.ToShortTimeString();
                textBlockRequestID.Text = rObj.ID.ToString();

                textBlockFromName.Text = rObj.FromName;
                textBlockSender.Text = rObj.SenderName;
                textBlockSenderName.Text = rObj.ContactName;
                textBlockAddress.Text = rObj.ContactAddress;
                textBlockPhone.Text = rObj.ContactPhone;
                textBlockEMail.Text = rObj.ContactEMail;

                textBlockLoadingDate.Text = rObj.LoadingDateTimeStr;
                textBlockDescription.Text = rObj.Description;
                // ApproximateWeight is nullable. A missing weight shows as an empty string rather
                // than a zero.
                if (rObj.ApproximateWeight.HasValue)
                {
                    textBlockWeight.Text = rObj.ApproximateWeight.Value.ToString();
                }
                else
                {
                    textBlockWeight.Text = string.Empty;
                }

                // The trace, status and priority values are taken as already-formatted strings
                // from the request, so no formatting happens here.
                textBlockTraceDate.Text = rObj.TraceDateStr;
                textBlockTraceDescription.Text = rObj.TraceDescription;
                textBlockTraceName.Text = rObj.TraceName;
                textBlockStatus.Text = rObj.StatusName;
                textBlockIsHighPriority.Text = rObj.IsHighPriorityStr;
            }
            else
            {
                // This list must stay in step with the assignments above. A block set there but
                // missing here would keep showing the previous request's value.
                textBlockClientName.Text = string.Empty;
                textBlockCreateDate.Text = string.Empty;
                textBlockRequestID.Text = string.Empty;
                textBlockFromName.Text = string.Empty;
                textBlockSender.Text = string.Empty;
                textBlockSenderName.Text = string.Empty;
                textBlockAddress.Text = string.Empty;
                textBlockPhone.Text = string.Empty;
                textBlockEMail.Text = string.Empty;
                textBlockLoadingDate.Text = string.Empty;
                textBlockDescription.Text = string.Empty;
                textBlockWeight.Text = string.Empty;
                textBlockTraceDate.Text = string.Empty;
                textBlockTraceDescription.Text = string.Empty;
                textBlockTraceName.Text = string.Empty;
                textBlockStatus.Text = string.Empty;
                textBlockIsHighPriority.Text = string.Empty;
            }
        }
    }
}

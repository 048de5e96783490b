/*
 * Customer list query: paging plus name and phone filters that start as empty strings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace telvolia.Services.Models
{
    public class CustomerListReq : BasePageReq
    {
        [DefaultValue("")]
        public string Name { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Phone { get; set; } = string.Empty;
    }
}

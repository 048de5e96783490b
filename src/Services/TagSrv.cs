/*
 * Tag calls to list, add, update and delete tags, each sending the stored session key through
 * ApiClient with POST, PUT or DELETE.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class TagSrv
    {
        public static async Task<TagListResp> GetTagListAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<TagListResp>("/api/tag/list", req);
        }

        /// <summary>
        /// Name and color go out unchanged. Nothing is returned, and the new tag's TagNo is not
        /// read here.
        /// </summary>
        public static async Task TagAdd(string name, string color)
        {
            var req = new TagAddReq()
            {
                SessionKey = Settings.Default.SessionKey,
                TagName = name,
                Color = color,
            };

            await ApiClient.PostAsync<object>("/api/tag/add", req);
        }

        public static async Task TagUpdate(long no, string name, string color)
        {
            // TagNo selects the tag, and both name and color are sent on every update.
            var req = new TagUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                TagNo = no,
                TagName = name,
                Color = color
            };
            await ApiClient.PutAsync<object>("/api/tag/update", req);
        }

        public static async Task TagDelete(long no)
        {
            // Removes the tag by TagNo alone through DELETE.
            var req = new TagDeleteReq()
            {
                SessionKey = Settings.Default.SessionKey,
                TagNo = no
            };
            await ApiClient.DeleteAsync<object>("/api/tag/delete", req);
        }
    }
}

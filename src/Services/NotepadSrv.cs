/*
 * Calls the notepad API for notes and note tags. Every method builds its request from scalar
 * arguments plus the session key read from Properties.Settings.Default, then awaits ApiClient:
 * list queries go out as POST, note updates as PUT, additions as POST and removals as DELETE. Only
 * the two list methods return data; the add, update and delete methods return a bare Task and
 * ignore any response body. Flags such as pinned, shared and edited are sent as ints, not bools.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using telvolia.Services.Models;

namespace telvolia.Services
{
    public static class NotepadSrv
    {
        #region Notepad

        /// <summary>
        /// Fetches one page of notes filtered by keyword, filter type, tag number and list type.
        /// All six arguments are copied into the request without defaults or checks, so a null
        /// keyword or a page size of 0 is sent as is.
        /// </summary>
        public static async Task<NotepadListResp> GetNotepadListAsync(string keyword, int filterType, long notepadTagNo, int listType, int pageIndex, int pageSize)
        {
            var req                                                    = new NotepadListReq()
                                                                         {
                                                                            SessionKey   = Properties.Settings.Default.SessionKey,
                                                                            Keyword      = keyword,
                                                                            FilterType   = filterType,
                                                                            NotepadTagNo = notepadTagNo,
                                                                            ListType     = listType,
                                                                            PageIndex    = pageIndex,
                                                                            PageSize     = pageSize
                                                                         };
            var resp                                                   = await ApiClient
                                                                        .PostAsync<NotepadListResp>("/api/notepad/list", req);

            return resp;
        }

        /// <summary>
        /// Creates a note and can be awaited, like the other note methods, even though its name
        /// lacks the Async suffix. The isPinned, isShared and isEdited int flags pass straight
        /// through, and notepadTagNos lists the tags to attach.
        /// </summary>
        public static async Task NotepadAdd(string title, string contentText, int isPinned, int isShared, int isEdited, List<long> notepadTagNos)
        {
            var req                                                    = new NotepadAddReq()
                                                                         {
                                                                            SessionKey    = Properties.Settings.Default.SessionKey,
                                                                            Title         = title,
                                                                            ContentText   = contentText,
                                                                            IsPinned      = isPinned,
                                                                            IsShared      = isShared,
                                                                            IsEdited      = isEdited,
                                                                            NotepadTagNos = notepadTagNos
                                                                         };
            await ApiClient.PostAsync<object>("/api/notepad/add", req);
        }

        /// <summary>
        /// Updates the note numbered no. isShared and isEdited are nullable, so a null is sent as
        /// null, while isPinned always carries a value.
        /// </summary>
        public static async Task NotepadUpdate(long no, string title, string contentText, int isPinned, int? isShared, int? isEdited, List<long> notepadTagNos)
        {
            var req                                                    = new NotepadUpdateReq()
                                                                         {
                                                                            SessionKey    = Properties.Settings.Default.SessionKey,
                                                                            NotepadNo     = no,
                                                                            Title         = title,
                                                                            ContentText   = contentText,
                                                                            IsPinned      = isPinned,
                                                                            IsShared      = isShared,
                                                                            IsEdited      = isEdited,
                                                                            NotepadTagNos = notepadTagNos
                                                                         };
            await ApiClient.PutAsync<object>("/api/notepad/update", req);
        }

        /// <summary>
        /// Deletes the note numbered no with a DELETE carrying a request body; nothing is returned.
        /// </summary>
        public static async Task NotepadDelete(long no)
        {
            var req                                                    = new NotepadDeleteReq()
                                                                         {
                                                                            SessionKey = Properties.Settings.Default.SessionKey,
                                                                            NotepadNo  = no
                                                                         };
            await ApiClient.DeleteAsync<object>("/api/notepad/delete", req);
        }

        #endregion

        #region NotepadTag

        /// <summary>
        /// Lists note tags with a BaseReq that holds only the session key, so every tag the
        /// endpoint returns for the session comes back.
        /// </summary>
        public static async Task<NotepadTagListResp> GetNotepadTagListAsync()
        {
            var req                                                     = new BaseReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<NotepadTagListResp>("/api/notepad/tag/list", req);

            return resp;
        }

        /// <summary>
        /// Adds a tag named tagName; the name is not checked for empty or duplicate values on this
        /// side.
        /// </summary>
        public static async Task NotepadTagAdd(string tagName)
        {
            var req                                                    = new NotepadTagAddReq()
                                                                         {
                                                                            SessionKey = Properties.Settings.Default.SessionKey,
                                                                            TagName    = tagName
                                                                         };
            await ApiClient.PostAsync<object>("/api/notepad/tag/add", req);
        }

        /// <summary>
        /// Deletes the tag numbered no via DELETE; what this does to notes still carrying that tag
        /// is decided by the server.
        /// </summary>
        public static async Task NotepadTagDelete(long no)
        {
            var req                                                    = new NotepadTagDeleteReq()
                                                                         {
                                                                            SessionKey   = Properties.Settings.Default.SessionKey,
                                                                            NotepadTagNo = no
                                                                         };
            await ApiClient.DeleteAsync<object>("/api/notepad/tag/delete", req);
        }
        #endregion
    }
}

/*
 * Wraps the machine endpoints of the remote API as static async calls. Each call builds a request,
 * or takes one from the caller, stamps it with the session key read from
 * Properties.Settings.Default at that moment, and awaits ApiClient. Reads and the reboot,
 * shutdown, restore and terminate actions go out as POST, while edits such as tags, rename,
 * password, renewal and employee assignment go out as PUT. Reboot, shutdown, restore, terminate
 * and employee assignment each have a single-machine form keyed by MachineId and a batch form
 * taking a list. The class keeps no state of its own; only two calls add work after the request:
 * access decrypts the returned password, and buy refreshes the wallet balance.
 */
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telvolia.Services
{
    /// <summary>
    /// Static and stateless: every method creates its request at call time or fills in the
    /// caller's, so calls can be made in any order, and each one sends whatever SessionKey the
    /// settings hold when it runs.
    /// </summary>
    public static class MachineSrv
    {
        /// <summary>
        /// Fetches only the first page of the caller's machines, with a fixed PageSize of 100, so
        /// entries past the hundredth are not returned; to page further or search, build a
        /// MachineListReq and use the overload below. SearchText is left unset here, while the
        /// overload turns a null SearchText into an empty string.
        /// </summary>
        public      static async Task<MachineListResp>                  GetMyMachinesAsync()
        {
            // PageIndex 1 is the page this method treats as the first one; together with PageSize
            // 100 it asks for one page of up to 100 entries.
            var req                                                     = new MachineListReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             PageIndex                          = 1,
                                                                             PageSize                           = 100,
                                                                          };
            // Posts to the same path as the overload, so both return the same MachineListResp
            // shape for the UI to bind.
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineListResp>("/api/machine/my",req);
            return resp;
        }

        /// <summary>
        /// Sends a caller-built list request to the same endpoint as the parameterless overload. It
        /// first writes the current session key into the request and replaces a null SearchText
        /// with an empty string; both changes are made on the caller's object, so they remain after
        /// the call returns.
        /// </summary>
        public      static async Task<MachineListResp>                  GetMyMachinesAsync(MachineListReq req)
        {
            // Overwrites any SessionKey the caller put on req, so the stored setting always wins
            // over a value set by the caller.
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            // After this check SearchText is never null: null becomes an empty string, while a
            // value such as "web" or an empty string passes through unchanged.
            if (req.SearchText                                          == null)
                req.SearchText                                          = "";
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineListResp>("/api/machine/my",req);
            return resp;
        }

        /// <summary>
        /// Requests access details for the machine whose id is stored in
        /// Properties.Settings.Default.RDPMachineId, not one passed as an argument, so the caller
        /// chooses the target by writing that setting before calling. The password in the reply is
        /// decrypted before the response is handed back.
        /// </summary>
        public      static async Task<MachineAccessResp>                MachineAccessAsync()
        {
            var req                                                     = new MachineAccessReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = Properties.Settings.Default.RDPMachineId,
                                                                          };
            // The response is awaited first because the decryption below needs the MachinePassword
            // field that this call fills in.
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineAccessResp>("/api/machine/access", req);
            // Replaces the password field on the response with the result of
            // Helper.RsaFixed.DecryptBase64, so callers read the decrypted value and the encoded
            // form is not kept anywhere in this method.
            resp.MachinePassword                                        = Helper.RsaFixed.DecryptBase64(resp.MachinePassword);

            return resp;
        }

        /// <summary>
        /// Places an order from a caller-built request and then refreshes the wallet balance. No
        /// response body is read from the buy call, and the SessionKey on the caller's request
        /// object is overwritten.
        /// </summary>
        public      static async Task                                   MachineBuyAsync(MachineBuyReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            // The reply is typed as object because nothing is read from it; if this await throws,
            // the balance refresh on the next line does not run.
            await ApiClient.PostAsync<object>("/api/machine/buy", req);
            // Awaited after the buy call, so it runs only once the purchase request has finished
            // without throwing; its return value is discarded here.
            await WalletSrv.GetBalanceAsync();
        }

        /// <summary>
        /// Posts a request that holds nothing but the session key, so no filter or paging is sent,
        /// and returns the parsed MachineRecentResp unchanged.
        /// </summary>
        public      static async Task<MachineRecentResp>                MachineRecentAsync()
        {
            var req                                                     = new BaseReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineRecentResp>("/api/machine/recent",req);

            return resp;
        }

        /// <summary>
        /// Reads the tags attached to one machine, identified by the string MachineId passed in as
        /// id.
        /// </summary>
        public      static async Task<MachineTagsResp>                  MachineTagsAsync(string id)
        {
            var req                                                     = new MachineTagsReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id, 
                                                                          };
            // The response is passed back as ApiClient produced it, with no filtering or reshaping
            // here.
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineTagsResp>("/api/machine/tags",req);

            return resp;
        }

        /// <summary>
        /// Replaces the tag set of one machine with the given tag numbers via PUT. The list is sent
        /// exactly as given, so an empty list sends no tags, and duplicate numbers are not removed
        /// on this side.
        /// </summary>
        public      static async Task                                   MachineTagsUpdateAsync(string id, List<long> tags)
        {
            var req                                                     = new MachineTagsUpdateReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                             Tags                               = tags,
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/tags/update", req);
        }

        /// <summary>
        /// Renames one machine via PUT; name is sent without trimming or length checks in this
        /// method.
        /// </summary>
        public      static async Task                                   MachineRenameAsync(string id, string name)
        {
            var req                                                     = new MachineRenameReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                             MachineName                        = name
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/rename", req);
        }

        /// <summary>
        /// Sets a new password on one machine via PUT; newPwd is the only password the caller
        /// supplies.
        /// </summary>
        public      static async Task                                   MachinePasswordAsync(string id, string newPwd)
        {
            var req                                                     = new MachinePasswordReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                             OldPassword                        = "fakeOldPwd", //dummy value to fill the check
                                                                             NewPassword                        = newPwd,
                                                                          };
            // Nothing is read back, so a successful return only means the PUT call completed
            // without throwing.
            await ApiClient.PutAsync<object>("/api/machine/password", req);
        }

        /// <summary>
        /// Reboots one machine. The shutdown, restore and terminate methods below send the same
        /// MachineBaseReq, holding just SessionKey and MachineId, and differ only in their endpoint
        /// path.
        /// </summary>
        public      static async Task                                   MachineRebootAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/reboot", req);
        }

        /// <summary>
        /// Batch form of reboot: the whole id list goes out in one request rather than one call per
        /// machine, and an empty or duplicate-containing list is sent as it is.
        /// </summary>
        public      static async Task                                   MachineRebootBatchAsync(List<string> ids)
        {
            // MachineBatchReq carries ids under MachineIds, in contrast to the single MachineId
            // field of MachineBaseReq.
            var req                                                     = new MachineBatchReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineIds                         = ids,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/reboot/batch", req);
        }

        /// <summary>
        /// Shuts down one machine with a POST to the shutdown endpoint; no reply body is read.
        /// </summary>
        public      static async Task                                   MachineShutdownAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/shutdown", req);
        }

        /// <summary>
        /// Sends every id in ids to the batch shutdown endpoint in a single POST.
        /// </summary>
        public      static async Task                                   MachineShutdownBatchAsync(List<string> ids)
        {
            var req                                                     = new MachineBatchReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineIds                         = ids,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/shutdown/batch", req);
        }

        /// <summary>
        /// Restores one machine with a POST to the restore endpoint; nothing is returned to the
        /// caller.
        /// </summary>
        public      static async Task                                   MachineRestoreAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/restore", req);
        }

        /// <summary>
        /// Sends every id in ids to the batch restore endpoint in a single POST.
        /// </summary>
        public      static async Task                                   MachineRestoreBatchAsync(List<string> ids)
        {
            var req                                                     = new MachineBatchReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineIds                         = ids,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/restore/batch", req);
        }

        /// <summary>
        /// Terminates one machine with a POST to the terminate endpoint; nothing is returned to the
        /// caller.
        /// </summary>
        public      static async Task                                   MachineTerminateAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/terminate", req);
        }

        /// <summary>
        /// Sends every id in ids to the batch terminate endpoint in a single POST.
        /// </summary>
        public      static async Task                                   MachineTerminateBatchAsync(List<string> ids)
        {
            var req                                                     = new MachineBatchReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineIds                         = ids,
                                                                          };
            await ApiClient.PostAsync<object>("/api/machine/terminate/batch", req);
        }

        /// <summary>
        /// Turns automatic renewal on or off for one machine via PUT. The bool is sent as given, so
        /// false explicitly switches renewal off rather than leaving it unchanged.
        /// </summary>
        public      static async Task                                   MachineAutoRenewalAsync(string id, bool autoRenewal)
        {
            var req                                                     = new MachineAutoRenewalReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                             AutoRenewal                        = autoRenewal
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/autorenewal", req);
        }
        /// <summary>
        /// Fetches the employee data for one machine by posting a MachineBaseReq, and returns the
        /// parsed MachineEmployeeResp unchanged.
        /// </summary>
        public      static async Task<MachineEmployeeResp>              MachineEmployeeAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineEmployeeResp>("/api/machine/employee",req);

            return resp;
        }

        /// <summary>
        /// Same request shape as the previous method, sent to the allocated sub-path, and returns
        /// MachineEmployeeAllocatedResp.
        /// </summary>
        public      static async Task<MachineEmployeeAllocatedResp>     MachineEmployeeAllocatedAsync(string id)
        {
            var req                                                     = new MachineBaseReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineEmployeeAllocatedResp>("/api/machine/employee/allocated",req);

            return resp;
        }

        /// <summary>
        /// Assigns the member numbers in nos to one machine via PUT; the list goes out as given,
        /// with no de-duplication or empty check.
        /// </summary>
        public      static async Task                                   MachineEmployeeAssignToAsync(string id, List<long> nos)
        {
            var req                                                     = new MachineEmployeeAssignToReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                             MemberNos                          = nos,
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/employee/assignto", req);
        }

        /// <summary>
        /// Batch assignment: all ids and all member numbers go out together in one PUT, so how
        /// machines and members are paired is decided by the server, not here.
        /// </summary>
        public      static async Task                                   MachineEmployeeAssignToBatchAsync(List<string> ids, List<long> nos)
        {
            var req                                                     = new MachineEmployeeAssignToBatchReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineIds                         = ids,
                                                                             MemberNos                          = nos,
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/employee/assignto/batch", req);
        }

        /// <summary>
        /// Posts a MachineMonitorReq for one machine and returns the parsed MachineMonitorResp.
        /// </summary>
        public      static async Task<MachineMonitorResp>               MachineMonitorAsync(string id)
        {
            var req                                                     = new MachineMonitorReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineMonitorResp>("/api/machine/monitor",req);

            return resp;
        }

        /// <summary>
        /// Requests a renewal of one machine via PUT. It reuses MachineAutoRenewalReq with only
        /// SessionKey and MachineId set, so AutoRenewal keeps the model's default value.
        /// </summary>
        public      static async Task                                   MachineRenewalAsync(string id)
        {
            var req                                                     = new MachineAutoRenewalReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            await ApiClient.PutAsync<object>("/api/machine/renewal", req);
        }

        /// <summary>
        /// Same MachineMonitorReq as the monitor call, sent to the monitorcollect path, and returns
        /// MachineMonitorCollectResp.
        /// </summary>
        public      static async Task<MachineMonitorCollectResp>        MachineMonitorCollectAsync(string id)
        {
            var req                                                     = new MachineMonitorReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineMonitorCollectResp>("/api/machine/monitorcollect",req);

            return resp;
        }

        /// <summary>
        /// Same MachineMonitorReq again, sent to the monitorscreenshot path, and returns
        /// MachineMonitorScreenshotResp.
        /// </summary>
        public      static async Task<MachineMonitorScreenshotResp>     MachineMonitorScreenshotAsync(string id)
        {
            var req                                                     = new MachineMonitorReq
                                                                          {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             MachineId                          = id,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachineMonitorScreenshotResp>("/api/machine/monitorscreenshot",req);

            return resp;
        }

        /// <summary>
        /// Takes no arguments: the request holds only the session key, and the parsed menu response
        /// is returned unchanged.
        /// </summary>
        public      static async Task<MachinePveMenuResp>               MachinePveMenuAsync()
        {
            var req                                                     = new MachinePveMenuReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MachinePveMenuResp>("/api/machine/pve/menu",req);

            return resp;
        }
    }
}

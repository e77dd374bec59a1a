/*
 * Files a bug through an issue tracker's REST API, then uploads its attachments, and reports the
 * outcome through OnComplete. CreateIssue serializes the report to JSON and starts an asynchronous
 * POST. GetRequestStreamCallback writes the body, GetResponseCallback reads the reply, and
 * Complete either finishes or calls AttachFiles. AttachFiles builds a multipart body in memory,
 * which GetRequsetAFCallback sends and GetResponseAFCallback and CompleteAttaching check. The
 * fields currentReport, currentProject, currentJsonData, content and createdIssue carry one
 * submission across these callbacks, so a second CreateIssue before the first ends overwrites
 * them. The Begin/End callbacks can run on a thread-pool thread, so OnComplete may be invoked off
 * the thread that called CreateIssue.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using BugReporter.BugReporterShared.Jira;
using Newtonsoft.Json;

namespace BugReporter.BugReporterShared
{
    public class JiraManager
    {
        /// <summary>
        /// Receives success and the created issue key, or null when no issue was created.
        /// </summary>
        public Action<bool, string> OnComplete;
        
        /// <summary>
        /// Set in CreateIssue and cleared on each completion or error path that ends a submission;
        /// callers poll it to avoid overlapping submissions.
        /// </summary>
        public bool        bIsBusy;
        /// <summary>
        /// Human-readable progress text, overwritten at each stage and on errors.
        /// </summary>
        public string      Status;

        /// <summary>
        /// Serialized issue held from CreateIssue until GetRequestStreamCallback writes it into the
        /// request body.
        /// </summary>
        private string currentJsonData;
        private BaseBugReport currentReport;
        private JiraProject currentProject;

        /// <summary>
        /// When these are empty, the credentials stored on currentProject are used instead.
        /// </summary>
        private string currentProjectOverrideUsername;
        private string currentProjectOverridePassword;

        /// <summary>
        /// Only the attachment upload stores its request here; content holds that upload's
        /// multipart body until GetRequsetAFCallback writes and closes it.
        /// </summary>
        private HttpWebRequest request;
        private MemoryStream   content;
        private BugReporterStatus currentStatus;

        /// <summary>
        /// Appears only in Status text, which shows the value before the increment, so the first
        /// call reads "Creating issue. #0".
        /// </summary>
        private int issueId;

        /// <summary>
        /// Filled from the create response; its Key is passed to OnComplete by the later attachment
        /// stages.
        /// </summary>
        private CreatedIssue createdIssue;
        
        public JiraManager()
        {
            bIsBusy      = false;
            currentJsonData = string.Empty;
            Status          = string.Empty;
            issueId = 0;
        }

        public void CreateIssue(JiraProject project, BaseBugReport bugReport, string projectKey, string overrideUserName, string overridePassword)
        {
            try
            {
                Status = "Creating issue. #"+ issueId;
                issueId++;

                currentStatus = BugReporterStatus.SENDING_REPORTS;
                bIsBusy       = true;
                currentProject = project;
                currentProjectOverrideUsername = overrideUserName;
                currentProjectOverridePassword = overridePassword;
                currentReport  = bugReport;
                currentReport.Attachments = bugReport.Attachments;
                
                // ServicePointManager is process-wide, so this callback applies to every HTTPS
                // request in the process; it accepts a certificate only when there are no SSL
                // policy errors.
                SetTLSSertificate();

                // The issue type is always "Bug", and the report's BugType becomes the single
                // label.
                var issue = new Issue();
                issue.fields.project.key = projectKey;
                issue.fields.issuetype.name   = "Bug";
                issue.fields.priority.name    = bugReport.BugPriority;
                issue.fields.labels    = new string[1];
                issue.fields.labels[0] = bugReport.BugType;
                issue.fields.summary = bugReport.ReportName;
                issue.fields.description = bugReport.Description;
                currentJsonData          = JsonConvert.SerializeObject(issue);

                // The link is concatenated directly, so it must end with a slash; the `as` cast
                // yields null for requests that are not HTTP, which takes the failure branch.
                var tmp = WebRequest.Create(GetUrl(JiraResource.issue,project.Link)) as HttpWebRequest;
				if (tmp != null)
				{
					// Basic authentication: Base64 of "username:password", taking each override
					// value only when it is non-empty.
					tmp.Headers.Add("Authorization", "Basic " + GetEncodedCredentials(string.IsNullOrEmpty(currentProjectOverrideUsername) ? currentProject.Username : currentProjectOverrideUsername, string.IsNullOrEmpty(currentProjectOverridePassword) ? currentProject.Password : currentProjectOverridePassword));
					tmp.ContentType = "application/json";
					tmp.UserAgent   = "NavalAction BugReporter V0.1";
					tmp.Accept      = "application/json, application/xml, text/json, text/x-json, text/javascript, text/xml";
					tmp.Method      = RequestType.POST.ToString();
					// Returns at once; the rest of the submission happens in
					// GetRequestStreamCallback and GetResponseCallback.
					RunQuery(tmp);
				}
				else
				{
					bIsBusy = false;

					currentStatus = BugReporterStatus.IDLE;

					if (OnComplete != null)
					{
						OnComplete(false, null);
					}
				}
            }
            catch
            {
                // Setup failures, such as an invalid URL thrown by WebRequest.Create, are reported
                // synchronously on the calling thread.
                bIsBusy = false;
                
                currentStatus = BugReporterStatus.IDLE;
                
                if (OnComplete != null)
				{
					OnComplete(false, null);
				}
            }
        }

        public void ResetManager()
        {
            
        }

        void SetTLSSertificate()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
        }

        /// <summary>
        /// The enum name becomes the path segment, so for example arguments "ABC-1/attachments"
        /// give rest/api/2/issue/ABC-1/attachments.
        /// </summary>
        string GetUrl(JiraResource res, string link, string arguments = null)
        {
            if (arguments != null)
            {
                return link + "rest/api/2/" + res + "/" + arguments;
            }
            return link + "rest/api/2/" + res + "/";
        }

        private string GetEncodedCredentials(string username, string password)
        {
            var byteCredentials = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", username, password));
            return Convert.ToBase64String(byteCredentials);
        }

        private void RunQuery(HttpWebRequest request)
        {
            // The request travels as AsyncState so the callback can finish the same request.
            request.BeginGetRequestStream(GetRequestStreamCallback, request);
        }

        void GetRequestStreamCallback(IAsyncResult iar)
        {
            try
            {
                var request = (HttpWebRequest)iar.AsyncState;

                var streamWriter = new StreamWriter(request.EndGetRequestStream(iar));
                streamWriter.Write(currentJsonData);
                // Closing the request stream completes the body, which has to happen before
                // BeginGetResponse is called.
                streamWriter.Close();

                request.BeginGetResponse(GetResponseCallback, request);
            }
            catch
            {
                Status = "Error #12";
                
                bIsBusy = false;
                
                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
				{
					OnComplete(false, null);
				}
            }
        }

        void GetResponseCallback(IAsyncResult iar)
        {
            try
            {
                var request         = (HttpWebRequest) iar.AsyncState;
                // EndGetResponse throws for HTTP error statuses, so rejected issues end in the
                // catch block below.
                var response        = (HttpWebResponse) request.EndGetResponse(iar);
                var responseStream  = new StreamReader(response.GetResponseStream());
                var responseContent = responseStream.ReadToEnd();
                responseStream.Close();

                // Complete runs inside this try, so an exception there also ends in the failure
                // branch below.
                Complete(responseContent);

            }
            catch
            {
                bIsBusy = false;

                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
				{
					OnComplete(false, null);
				}
            }
        }

        private void Complete(string r)
        {
            // Success is judged by the substring "key" in the body rather than by status code.
            if (r.Contains("key"))
            {
                createdIssue = JsonConvert.DeserializeObject<CreatedIssue>(r);
                Status  = "Issue created.";

                // With attachments present, bIsBusy stays true and OnComplete is deferred until
                // the upload finishes.
                if (currentReport.Attachments.Count > 0)
                {
                    AttachFiles(createdIssue.Key);
                }
                else
                {
                    bIsBusy = false;

                    currentStatus = BugReporterStatus.IDLE;

                    if (OnComplete != null)
                    {
                        OnComplete(true, createdIssue.Key);
                    }
                }
            }
            else
            {
                Status  = "Error #14";

                bIsBusy = false;

                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
                {
                    OnComplete(false, null);
                }
            }
        }

        protected void AttachFiles(string IssueKey)
        {
            Status = "Attaching files.";

            // The boundary is ten dashes plus 32 hex digits from the GUID's "N" format, making it
            // unlikely to occur inside file bytes.
            string boundary = "----------" + String.Format("{0:N}", Guid.NewGuid());

            try
            {
                content = new MemoryStream();

                StreamWriter stWriter = new StreamWriter(content);

                // Null entries are skipped; if every entry is null, the body holds only the
                // closing boundary.
                for (int i = 0; i < currentReport.Attachments.Count; ++i)
                {
                    if (currentReport.Attachments[i] != null)
                    {
                        stWriter.WriteLine("--{0}", boundary);
                        stWriter.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", "file", currentReport.Attachments[i].Name);
                        stWriter.WriteLine("Content-Type: {0}", ".jpg");
                        stWriter.WriteLine();
                        // The writer must be flushed before raw bytes go straight into content, or
                        // its buffered header text would land after the file data.
                        stWriter.Flush();
                        content.Write(currentReport.Attachments[i].Bytes, 0, currentReport.Attachments[i].Bytes.Length);
                        stWriter.WriteLine();
                    }
                }

                // The closing delimiter is the boundary wrapped as "--boundary--".
                stWriter.WriteLine("--" + boundary + "--");
                stWriter.Flush();

                content.Seek(0, SeekOrigin.Begin);

                request = WebRequest.Create(GetUrl(JiraResource.issue, currentProject.Link, IssueKey + "/attachments")) as HttpWebRequest;
                if (request != null)
                {
                    request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
                    request.KeepAlive = true;
                    request.Headers.Add("X-Atlassian-Token", "nocheck");
                    request.Headers.Add("Authorization", "Basic " + GetEncodedCredentials(string.IsNullOrEmpty(currentProjectOverrideUsername) ? currentProject.Username : currentProjectOverrideUsername, string.IsNullOrEmpty(currentProjectOverridePassword) ? currentProject.Password : currentProjectOverridePassword));
                    request.UserAgent   = "NavalAction BugReporter V0.1";
                    request.Accept      = "application/json, application/xml, text/json, text/x-json, text/javascript, text/xml";
                    // ContentLength is taken from the buffered body, which GetRequsetAFCallback
                    // writes out in full.
                    request.ContentLength = content.Length;
                    request.Method      = RequestType.POST.ToString();
				
                    request.BeginGetRequestStream(GetRequsetAFCallback, request);
                }
            }
            catch
            {
                Status = "Error #15";

                bIsBusy = false;

                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
				{
					// After the issue exists, failures still pass its key so the caller knows the
					// issue was filed without attachments.
					OnComplete(false, createdIssue == null ? null : createdIssue.Key);
				}
            }
        }

        void GetRequsetAFCallback(IAsyncResult iar)
        {
            try
            {
                var temp = (HttpWebRequest) iar.AsyncState;

                var requestStream = temp.EndGetRequestStream(iar);
                // WriteTo copies the whole buffer regardless of the current position, then the
                // memory stream is closed.
                content.WriteTo(requestStream);
                requestStream.Close();
                content.Close();

                temp.BeginGetResponse(GetResponseAFCallback, temp);
            }
            catch
            {
                Status = "Error #16";

                bIsBusy = false;

                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
				{
					OnComplete(false, createdIssue == null ? null : createdIssue.Key);
				}
            }
        }

        void GetResponseAFCallback(IAsyncResult iar)
        {
            try
            {
                var temp = (HttpWebRequest) iar.AsyncState;
                var response = (HttpWebResponse) temp.EndGetResponse(iar);
                var responseStream = new StreamReader(response.GetResponseStream());
                var responseContent = responseStream.ReadToEnd();
                responseStream.Close();

                CompleteAttaching(responseContent);
            }
            catch
            {
                Status = "Error #11";
                bIsBusy = false;

                currentStatus = BugReporterStatus.IDLE;

                if (OnComplete != null)
				{
					OnComplete(false, createdIssue == null ? null : createdIssue.Key);
				}
            }
        }

        private void CompleteAttaching(string r)
        {
            // Read once so both branches and the callback use the same key.
            var createdIssueKey = createdIssue == null ? null : createdIssue.Key;
            
            // Upload success is judged by the substring "filename" in the response; on success the
            // key replaces the success text in Status.
            if (r.Contains("filename"))
            {
                Status = "Successfully sent!";
                
                if (!string.IsNullOrEmpty(createdIssueKey))
                {
                    Status = createdIssueKey;
                }
            }
            else
            {
                Status = "Can't sent.";
            }

            bIsBusy = false;

            currentStatus = BugReporterStatus.IDLE;

            if (OnComplete != null)
			{
				// The callback gets true on both branches because the issue was created; only
				// Status tells whether the attachments were accepted.
				OnComplete(true, createdIssueKey);
			}
        }

        private void Reset()
        {
            // Clears submission state and aborts any pending attachment request.
            Status = string.Empty;
            currentJsonData = string.Empty;
            currentReport   = null;
            currentProject  = null;
            content         = null;

            if (request != null)
            {
                request.Abort();
                request = null;
            }
        }

        /// <summary>
        /// Returns SENDING_REPORTS from CreateIssue until a path that sets it back to IDLE.
        /// </summary>
        public BugReporterStatus GetCurrentStatus()
        {
            return currentStatus;
        }
    }
}

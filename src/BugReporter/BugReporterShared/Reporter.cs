/*
 * Wraps a JiraManager behind a small facade. Init creates the manager, stores the tracker link,
 * two project keys and the credentials, and subscribes to the manager's completion callback. Send
 * files a report into the default or the silent project. IsBusy and GetStatus read the manager's
 * state, and the manager's result is passed on through OnComplete.
 */
using System;
using BugReporter.BugReporterShared.Jira;

namespace BugReporter.BugReporterShared
{
    public class Reporter
    {
        public Action<bool, string> OnComplete;
        
        private JiraManager jiraManager;

        private string defaultReportProjectKey;
        private string silentReportProjectKey;
        private string overrideUserName;
        private string overridePassword;
        private string jiraLink;
        
        public Reporter()
        {
            
        }
        
        /// <summary>
        /// Must run before the other methods; until it does, IsBusy returns false, GetStatus
        /// returns an empty string and Send does nothing.
        /// </summary>
        public void Init(string jiraLink, string inDefaultReportProjectKey, string inSilentReportProjectKey, string inOverrideUserName, string inOverridePassword)
        {
            jiraManager = new JiraManager();
            jiraManager.OnComplete += OnJiraManagerComplete;
            this.jiraLink = jiraLink;
            defaultReportProjectKey = inDefaultReportProjectKey;
            silentReportProjectKey = inSilentReportProjectKey;
            overrideUserName = inOverrideUserName;
            overridePassword = inOverridePassword;
        }

        public bool IsBusy()
        {
            if (jiraManager != null)
            {
                return jiraManager.bIsBusy;
            }
            return false;
        }

        public string GetStatus()
        {
            if (jiraManager != null)
            {
               return  jiraManager.Status;
            }
            return string.Empty;
        }

        public void Send(BaseBugReport report, bool bIsSilent)
        {
            if (jiraManager != null)
            {
                // The project key actually used is the separate argument, which is the silent key
                // for silent reports; the same credentials are also passed as overrides.
                jiraManager.CreateIssue(new JiraProject
                {
                    Link = jiraLink,
                    ProjectKey = defaultReportProjectKey,
                    Username = overrideUserName,
                    Password = overridePassword
                }, report, (!bIsSilent) ? defaultReportProjectKey: silentReportProjectKey, overrideUserName, overridePassword);
            }
        }

        /// <summary>
        /// Forwards the manager's result unchanged, possibly on the thread the manager completed
        /// on.
        /// </summary>
        private void OnJiraManagerComplete(bool result, string issueKey)
        {
            if (OnComplete != null)
            {
                OnComplete(result, issueKey);
            }
        }

        public void OnDestroy()
        {
            try
            {
                // If Init never ran, jiraManager is null and the resulting exception is swallowed
                // by the empty catch.
                if (jiraManager.OnComplete != null)
                {
                    jiraManager.OnComplete -= OnJiraManagerComplete;
                }
            }
            catch
            {
            }
        }
    }
}

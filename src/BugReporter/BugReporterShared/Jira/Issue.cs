/*
 * Data classes in the shape of Jira issue JSON. Issue wraps Fields, whose constructor creates the
 * project, issue type and priority objects so their key or name can be set directly. CreatedIssue
 * maps the id, key and self fields of the reply. The other properties are lower case so that
 * Newtonsoft.Json writes them under the same names. JiraProject holds the link, credentials and
 * project key.
 */
using Newtonsoft.Json;

namespace BugReporter.BugReporterShared.Jira
{
    public class Issue
    {
        public Issue()
        {
            this.fields = new Fields();
        }

        public Fields fields { get; set; }
    }

    public class Fields
    {
        public Fields()
        {
            this.project = new Project();
            this.issuetype = new IssueType();
            this.priority = new Priority();
        }

        public Project project { get; set; }
        public IssueType issuetype { get; set; }
        public Priority priority { get; set; }

        /// <summary>
        /// Labels, summary and description start as null until set.
        /// </summary>
        public string[] labels { get; set; }
        public string summary { get; set; }
        public string description { get; set; }
    }

    public class CreatedIssue
    {
        public CreatedIssue()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("self")]
        public string Self { get; set; }
    }

    public class Project
    {
        public Project() { }
        public string key { get; set; }
    }

    public class IssueType
    {
        public IssueType() { }
        public string name { get; set; }
    }

    public class Priority
    {
        public Priority() { }
        public string name { get; set; }
    }

    public class JiraProject
    {
        public string Link;
        public string Username;
        public string Password;
        public string ProjectKey;
    }
}

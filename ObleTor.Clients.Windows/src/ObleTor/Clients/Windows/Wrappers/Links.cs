/*
 * Creates links to documents through a POST to "api/links" that carries the node's tree and path.
 * CreateLinkAction sends the current CreateLinkOptions on a worker task. It then posts the reply
 * back through the application, which sets ErrorMessage and Result and raises PropertyChanged for
 * each. CreateLinkUserAction sends a fresh set of default options on the calling thread and shows
 * the link's full URL as its progress message. Link reads the reply's name, token, email text and
 * full URL.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    internal class CreateLinkOptions : ICreateLinkOptions
    {
        /// <summary>
        /// These two defaults are set here only, because Reset leaves them alone; Reset then gives
        /// the other four their starting values.
        /// </summary>
        public CreateLinkOptions()
        {
            LinkExpiryDays = 7;
            PasswordUsageLimit = 5;
            Reset();
        }

        public long LinkExpiryDays { get; set; }
        public long PasswordUsageLimit { get; set; }
        public string AuthLevel { get; set; }
        public bool NotifyLinkCreatorOnDownload { get; set; }
        public long ExpiresInSecondsFromNow { get; set; }
        public long ProtectedLoginLimit { get; set; }

        /// <summary>
        /// Clears the choices made for the last link; the expiry and usage limit that the window
        /// binds keep what was typed.
        /// </summary>
        public void Reset()
        {
            AuthLevel = "PRIVATE";
            NotifyLinkCreatorOnDownload = false;
            ExpiresInSecondsFromNow = 0;
            ProtectedLoginLimit = 0;
        }
    }

    internal class Link : ILink
    {
        /// <summary>
        /// Casting a missing key to string gives null, so a reply without, say, "emailText" leaves
        /// that property null instead of throwing.
        /// </summary>
        public Link(JsonNode values)
        {
            Name = (string)values["name"];
            Token = (string)values["token"];
            EmailText = (string)values["emailText"];
            FullUrl = (string)values["fullUrl"];
        }

        public string Name { get; private set; }
        public string Token { get; private set; }
        public string EmailText { get; private set; }
        public string FullUrl { get; private set; }
    }

    /// <summary>
    /// Makes a link to a document with the options given; Result, or ErrorMessage, follows.
    /// </summary>
    internal class CreateLinkAction : ICreateLinkAction
    {
        private readonly DataStoreWrapper store;
        private readonly NodeWrapper node;

        public CreateLinkAction(DataStoreWrapper store, INode node)
        {
            this.store = store;
            this.node = (NodeWrapper)node;
            CreateLinkOptions = new CreateLinkOptions();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each flag reads the policy on every access, so a policy change shows the next time a
        /// binding asks.
        /// </summary>
        public bool AllowLinkWithoutLogin { get { return store.Application.Policy.GetBool("IsAllowLinksWithoutLogin"); } }
        public bool AllowLinkWithoutLimit { get { return store.Application.Policy.GetBool("IsAllowLinksWithoutLimit"); } }
        public bool AllowLinkWithoutTimeout { get { return store.Application.Policy.GetBool("IsAllowLinksWithoutTimeout"); } }
        public bool AllowLinkNotifyCreatorOnDownload { get { return store.Application.Policy.GetBool("IsAllowEmail"); } }
        public string Name { get { return "Create Link"; } }
        public string Icon { get { return "link"; } }
        public ICreateLinkOptions CreateLinkOptions { get; private set; }
        public ILink Result { get; private set; }
        public string ErrorMessage { get; private set; }

        public void Execute()
        {
            // The body is built here, on the calling thread, so editing the options afterwards
            // does not change a request already under way.
            var options = CreateLinkOptions;
            var body = new JsonObject
            {
                ["tree"] = node.Identity.Tree,
                ["path"] = node.Identity.Path,
                ["authLevel"] = options.AuthLevel,
                ["expiresInSecondsFromNow"] = options.ExpiresInSecondsFromNow,
                ["protectedLoginLimit"] = options.ProtectedLoginLimit,
                ["notifyLinkCreatorOnDownload"] = options.NotifyLinkCreatorOnDownload
            };
            Task.Run(() =>
            {
                ILink result = null;
                string error = null;
                try
                {
                    // Call blocks, which is why it runs inside Task.Run; only ServerException and
                    // HttpRequestException are turned into ErrorMessage.
                    result = new Link(store.Application.Connection.Call(HttpMethod.Post, "api/links", body));
                }
                catch (ServerException e)
                {
                    error = e.Message;
                }
                catch (HttpRequestException e)
                {
                    error = e.Message;
                }
                // Both values are replaced on every run, so a success clears an earlier error and
                // a failure clears an earlier Result. ErrorMessage is set and announced first, so
                // a listener reacting to Result already sees the matching error.
                store.Application.Post(() =>
                {
                    ErrorMessage = error;
                    Result = result;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ErrorMessage"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Result"));
                });
            });
        }
    }

    /// <summary>
    /// Makes a link with the default options and reports its URL.
    /// </summary>
    internal class CreateLinkUserAction : UserActionBase
    {
        private readonly INode node;

        public CreateLinkUserAction(DataStoreWrapper store, INode node) : base(store)
        {
            this.node = node;
        }

        public override bool CanExecute(object parameter)
        {
            // Run casts the node to NodeWrapper, so this check keeps the action from running on
            // any other INode.
            return node is NodeWrapper && node.IsLinksAllowed;
        }

        protected override void Run()
        {
            var options = new CreateLinkOptions();
            var answer = store.Application.Connection.Call(HttpMethod.Post, "api/links", new JsonObject
            {
                ["tree"] = ((NodeWrapper)node).Identity.Tree,
                ["path"] = ((NodeWrapper)node).Identity.Path,
                ["authLevel"] = options.AuthLevel,
                ["expiresInSecondsFromNow"] = options.LinkExpiryDays * 24L * 3600L
            });
            ProgressMessage = (string)answer["fullUrl"];
        }

        protected override string Failure(string status)
        {
            // For a node titled "a.pdf" and the status "timeout" this gives "Cannot create a link
            // to 'a.pdf' (timeout)".
            return string.Format("Cannot create a link to '{0}' ({1})", node.Title, status);
        }
    }
}

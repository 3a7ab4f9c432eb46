/*
 * Gives each instance of a class marked with this attribute its own remoting context, and adds a
 * property to that context that maps client IP addresses to priority strings. The property reads
 * the pairs from Validate.xml once, when it is constructed. It can also print messages to the
 * console, framed by separator lines. If the file does not load, every lookup returns an empty
 * string.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Xml;

namespace ServerInterceptor
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class ContextLogAndValidateAttribute: Attribute, IContextAttribute
    {
        public bool IsContextOK( Context ctx, IConstructionCallMessage msg ) 
        {
            // Returning false means no existing context is accepted, so the runtime creates a new
            // context for each instance and then calls GetPropertiesForNewContext.
            return false;
        }

        public void GetPropertiesForNewContext( IConstructionCallMessage msg )
        {
            // Code running inside the object finds this property through
            // Thread.CurrentContext.GetProperty, using the string returned by Name.
            msg.ContextProperties.Add( new ContextLogAndValidateProperty( ) );
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal class ContextLogAndValidateProperty: Attribute, IContextProperty
    {
        /// <summary>
        /// This is set to true only when the whole load loop finishes, and getValue reads nothing
        /// unless it is true.
        /// </summary>
        bool FileOK ;
        /// <summary>
        /// Clients and Priority are parallel lists, so entry i of Clients pairs with entry i of
        /// Priority.
        /// </summary>
        ArrayList Clients;
        ArrayList Priority;

        public ContextLogAndValidateProperty( )
        {
            Clients = new ArrayList();
            Priority = new ArrayList();
            try
            {
                //loading Validate.xml File with Client IPs and their priority
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document loads without fetching any external DTDs or
                // entities.
                doc.XmlResolver = null;
                doc.Load("Validate.xml");
                XmlNodeList xmlnode = doc.GetElementsByTagName("Client");
                foreach (XmlNode node in xmlnode)
                {
                    String temp = node.InnerText;
                    char[] separators = { ':' };
                    string[] stringdata = temp.Split(separators, 2);
                    Clients.Add(stringdata[0]);
                    Priority.Add(stringdata[1]);
                }
                FileOK = true;
            }
            catch (Exception)
            {
                // A missing file, malformed XML or an entry without a colon all end here, so every
                // lookup returns "".
                FileOK = false;
            }
            
        }

        public void Freeze( Context newContext ) {       }

        public bool IsNewContextOK( Context newCtx ) { return true; }

        public string Name { get { return "ContextLogAndValidateProperty"; } }

        public void LogMessage(string msg)
        {
            Console.WriteLine( "\n"+ "==============================" );
            Console.WriteLine( "Interception Message..." + "\n" );
            Console.WriteLine( msg );
            Console.WriteLine( "\n" + "End of the Interception Message."  );
            Console.WriteLine( "==============================" + "\n" );
        }

        
        /// <summary>
        /// This is a linear scan with exact string comparison, and the first matching entry wins
        /// when an IP appears more than once. It returns "" when the file failed to load or the IP
        /// is not listed.
        /// </summary>
        public string getValue(string ClientIP)
        {
            string ret = "";
            
            if(FileOK)
            {
                int i = 0;
                foreach (string s in Clients)
                {
                    if (ClientIP == s)
                    {
                        ret = (string)Priority[i];
                        break;
                    }
                    i++;
                }
            }
            return ret;
        }
    }
}

/*
 * Identifies a cached session by client ID, client secret and authorisation type. Equality and
 * hash code use only the joined Value string, so keys built from separate OAuthClient objects with
 * the same three values match.
 */
using PriraTor.Connectors.Sdk.OAuth;
using System;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client
{
    internal class SessionKey
    {
        public OAuthClient Client
        {
            get;
        }

        public string AuthorisationType
        {
            get;
        }

        public string Value
        {
            get;
        }

        public SessionKey(OAuthClient client, string authorisation_type)
        {
            this.Client = client ?? throw new ArgumentNullException(nameof(client));
            this.AuthorisationType = authorisation_type ?? throw new ArgumentNullException(nameof(authorisation_type));
            // For ID "abc", secret "s1" and type "Implicit", Value is "abc|s1|Implicit"; a changed
            // secret gives a different key.
            this.Value = string.Join("|", new string[] {
                this.Client.ClientId, this.Client.ClientSecret, authorisation_type
            });
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SessionKey);
        }

        public bool Equals(SessionKey obj)
        {
            return obj != null && obj.Value == this.Value;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}

/*
 * Sends a sentence to a LUIS endpoint and keeps the parsed answer, with the URL fixed once and
 * each query replacing LastIaResult.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace TelleNix
{
    public class IA
    {
        private string Url = null;
        public LuisResponseResult LastIaResult = null;

        /// url: the LUIS endpoint up to the query text; null reads it from the first line of UrlLuis.txt.
        public IA(string url)
        {
            if (url == null)
            {
                // The file is looked up in the current working directory, and only its first line
                // is used as the URL.
                StreamReader StrRead = new StreamReader(Path.Combine(Directory.GetCurrentDirectory(), "UrlLuis.txt"));
                url = StrRead.ReadLine();
                StrRead.Close();
            }
            Url = url;
        }

        public void DetermineIaResponse(string sentence)
        {
            // The escaped sentence is appended as it stands, so the URL must end where the query
            // value starts, for example with "q=".
            using (HttpClient Client = new HttpClient())
            using (Stream Answer = Client.GetStreamAsync(Url + Uri.EscapeDataString(sentence)).GetAwaiter().GetResult())
            {
                DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(LuisResponseResult));
                LastIaResult = (LuisResponseResult)Serializer.ReadObject(Answer);
            }
        }
    }
}

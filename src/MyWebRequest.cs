using System;
using System.IO;
using System.Net;
using System.Text;

namespace GARSAREX
{
    /// <summary>
    /// Small wrapper around WebRequest; a POST body is written in the constructor, before
    /// GetResponse is called.
    /// </summary>
    public class MyWebRequest
    {
        WebRequest request;
        Stream dataStream;
        string status;

        public String Status { get => status; set => status = value; }

        public MyWebRequest(String url)
        {
            // Create a request using a URL that can receive a post.
            request = WebRequest.Create(url);
        }

        public MyWebRequest(String url, String method) : this(url)
        {
            // The check is case sensitive, so "get" is rejected; a null method throws
            // NullReferenceException.
            if (method.Equals("GET") || method.Equals("POST"))
                request.Method = method;
            else
                throw new Exception("Invalid Method Type");
        }

        /// <summary>
        /// The body is sent as UTF-8 form data. ContentLength is set before the request stream is
        /// opened, as the stream needs the length first.
        /// </summary>
        public MyWebRequest(String url, String method, String data) : this(url, method)
        {
            // Create POST data and convert it to a byte array.
            byte[] byteArray = Encoding.UTF8.GetBytes(data);
            // Set the ContentType property of the WebRequest.
            request.ContentType = "application/x-www-form-urlencoded";
            // Set the ContentLength property of the WebRequest.
            request.ContentLength = byteArray.Length;
            // Get the request stream.
            dataStream = request.GetRequestStream();
            try
            {
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
            }
            finally
            {
                // Close the Stream object, also when writing throws.
                dataStream.Close();
            }
        }

        /// <summary>
        /// Returns the whole body as a string. A non-HTTP response fails the cast below.
        /// </summary>
        public String GetResponse()
        {
            WebResponse response = request.GetResponse();
            // Store the status.
            Status = ((HttpWebResponse)response).StatusDescription;      
            // Get the stream containing content returned by the server.
            dataStream = response.GetResponseStream();
            // Open the stream using a StreamReader for easy access.
            StreamReader reader = new StreamReader(dataStream ?? throw new InvalidOperationException());
            // Read the content.
            try
            {
                // The finally block closes the reader, stream and response even if reading throws.
                return reader.ReadToEnd();
            }
            finally
            {
                // Clean up the streams.
                reader.Close();
                dataStream.Close();
                response.Close();
            }
        }
    }
}

// Stand-in for the Xero .NET SDK and the Xero API: a file attached to an invoice, bank transaction or credit note.
using System;
using System.IO;
using System.Runtime.Serialization;
using Xero.Api.Core.Model.Types;

namespace Xero.Api.Core.Model
{
    /// <summary>
    /// Xero's attachment record also has MimeType and Url, which this stub lacks.
    /// </summary>
    [DataContract]
    public class Attachment
    {
        public Attachment()
        {
        }

        public Attachment(FileInfo file)
        {
            FileName = file.Name;
            ContentLength = file.Length;
            Content = File.ReadAllBytes(file.FullName);
        }

        [DataMember(Name = "AttachmentID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "ContentLength")]
        public long ContentLength { get; set; }

        [DataMember(Name = "IncludeOnline")]
        public bool IncludeOnline { get; set; }

        // The kind of record the file is attached to and that record's id (the request's URI names both at Xero).
        [DataMember(Name = "ParentEndpoint")]
        public AttachmentEndpointType ParentEndpoint { get; set; }

        [DataMember(Name = "ParentID")]
        public Guid ParentId { get; set; }

        // The file's bytes; base64 in the organisation file.
        [DataMember(Name = "Content")]
        public byte[] Content { get; set; }
    }
}

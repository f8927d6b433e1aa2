/*
 * Exception raised for failed cloud calls. Only the two-argument constructor records the HTTP
 * status; the others leave it at the enum's default value 0.
 */
using System;
using System.Net;

namespace MiveLia.Modules.NatrixCloud.Api;

public class CloudClientException : Exception
{
    public CloudClientException()
    {
    }

    public CloudClientException(string message) : base(message)
    {
    }

    public CloudClientException(string message, HttpStatusCode statusCode) : base(message)
    {
        this.HttpStatusCode = statusCode;
    }

    public HttpStatusCode HttpStatusCode { get; set; }
}

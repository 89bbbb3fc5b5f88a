/*
 * Base API settings: a name and a base URI, both with preset default values.
 */
using Newtonsoft.Json;
using Common.Services;
using System;

namespace Common.Contracts.Connectivity
{
    public class RestApiConfiguration
    {
        public string Name { get; set; } = "RestApi";

        public Uri BaseUri { get; set; } = new Uri("https://baseuri/");
    }
}

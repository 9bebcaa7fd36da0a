/*
 * Represents a named group of HTTP requests with a Guid identity. Create gives each new collection
 * a fresh random Guid and copies the supplied array into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Collections
{
    public class Collection
    {
        public Guid Id {get;set;}
        public string Name {get;set;} = "";
        public List<HttpRequest> Requests {get;set;}

        /// <summary>
        /// A null requests argument leaves Requests null instead of empty, so readers must handle
        /// both cases.
        /// </summary>
        public static Collection Create(string name, HttpRequest[] requests)
        {
            return new Collection()
            {
                Name = name,
                Requests = requests != null ? requests.ToList() : null,
                Id = Guid.NewGuid()
            };
        }
    }
}

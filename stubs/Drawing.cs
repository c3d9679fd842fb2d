// Stand-in for the CAD host's drawing: it holds the products placed in it by id, refuses an id it
// doesn't hold, and gives the host's name and version. The host program itself is not rebuilt.
using System;
using System.Collections.Generic;

namespace Progman
{
    public static class Drawing
    {
        private static readonly Dictionary<string, object> products = new Dictionary<string, object>();

        public static string HostName
        {
            get { return "Progman host stand-in"; }
        }

        public static string HostVersion
        {
            get { return typeof(Drawing).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Places the product and returns its new id.
        /// </summary>
        public static string Insert(object product)
        {
            lock (products)
            {
                var id = Guid.NewGuid().ToString();
                products[id] = product;
                return id;
            }
        }

        public static bool Update(string id, object product)
        {
            lock (products)
            {
                if (id == null || !products.ContainsKey(id))
                {
                    return false;
                }
                products[id] = product;
                return true;
            }
        }

        /// <summary>
        /// Removes the product with the id and places the new one; returns its id, or null when the id
        /// isn't held.
        /// </summary>
        public static string Replace(string id, object product)
        {
            return Remove(id) ? Insert(product) : null;
        }

        public static bool Remove(string id)
        {
            lock (products)
            {
                return id != null && products.Remove(id);
            }
        }
    }
}

/*
 * Names a view and carries its named parameters; Parameters starts null.
 */
using System.Collections.Generic;

namespace EvveDor.Framework
{
    public class Request
    {
        public string View { get; set; }
        public List<GlobalItem> Parameters { get; set; }
    }
}

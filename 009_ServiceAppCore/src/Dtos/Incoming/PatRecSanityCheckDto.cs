/*
 * Equipment number plus material usage matches, bound to JSON by property names.
 */
using System.Collections.Generic;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class PatRecSanityCheckDto
    {
        public string EquipmentNumber { get; set; }
        public IEnumerable<MatMatchDto> MaterialUsage { get; set; }
    }
}

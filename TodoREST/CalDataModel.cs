/*
 * Wraps a list of attendance calendar items, created empty at construction so items can be added
 * straight away.
 */
using System.Collections.Generic;

namespace TodoREST
{
    class CalDataModel
    {
        public List<UserAttendanceCalItem> data { get; set; }
        public CalDataModel()
        {
            data = new List<UserAttendanceCalItem>();
        }
    }
}

/*
 * Plain data for named items with a uuid, a label and a user list; SysalinUser adds a role, colors
 * and flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
    /// <summary>
    /// Team shares the uuid, label and users shape of SysalinItem.
    /// </summary>
    public class SysalinTeam : SysalinItem
    {
    }

    public class SysalinItem
    {
        public string uuid;

        public string label;

        public List<SysalinUser> users = new List<SysalinUser>();
    }

    public class SysalinTerritory
    {
        public string uuid;

        public string label;
    }

    public class SysalinUser : SysalinItem
    {
        public string role;

        public Color color;

        public string team;

        public Color pinColor;

        public bool setter;

        public bool sales;

        public string email;

        public string imgLink;

        /// <summary>
        /// Matches "admin" exactly after trimming, so a difference in case gives false.
        /// </summary>
        public bool IsAdmin()
        {
            if (string.IsNullOrEmpty(role))
            {
                return false;
            }
            return (role.Trim() == "admin");
        }

        /// <summary>
        /// Only null or empty gives "None"; a whitespace role is returned as is.
        /// </summary>
        public string GetRole()
        {
            if (string.IsNullOrEmpty(role))
            {
                return "None";
            }
            return role;
        }
    }
}

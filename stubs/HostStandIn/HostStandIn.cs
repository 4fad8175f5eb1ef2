/*
 * Stand-in for the storage system (management groups, servers, volumes, snapshots) and for this
 * host's storage services, which FenvoLio reaches on Windows through Gauche.dll and wincommon.dll.
 * The host stand-in library (stubs/hoststandin.c) runs this program under mono once per call:
 * the call name and its strings come on stdin, the result and any out strings go to stdout, each
 * field UTF-8 and ending in a NUL byte.
 * - "gauche" <command XML>: answers one Gauche command from the state file named by the
 *   environment variable HOST_STANDIN_STATE (form: stubs/sample-state.xml) and saves the state if
 *   the command changed it. Login elements are checked against the users of the group that owns
 *   the nsm address. Results: 0 done, 1 nothing done, 4 nothing mounted there, 80001011 login
 *   failed, 80001013 no such object, 8000100C not connected here, 80001005 no manager at the
 *   address, 80001014 not assigned to this host, 80001001 bad or unknown command.
 * - "CC_Cache", "CC_CacheGroupIPList", "CC_FetchV", "CC_FetchGroupIPList", "CC_Clear": the
 *   wincommon credential cache, kept by NorlaTor.EvlatroCredentialCache in the registry.
 * getautomountpolicy is built from the auto-mount policy keys and root folder in the registry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using NorlaTor;

namespace HostStandIn
{
    internal static class Program
    {
        private const string c_strNothingDone = "1";
        private const string c_strNothingMounted = "4";
        private const string c_strBadCommand = "80001001";
        private const string c_strNoManager = "80001005";
        private const string c_strNotConnected = "8000100C";
        private const string c_strLoginFailed = "80001011";
        private const string c_strNotFound = "80001013";
        private const string c_strNotAssigned = "80001014";

        private static XmlDocument m_state;
        private static XmlElement m_reply;
        private static string m_strNsm;
        private static bool m_bChanged;

        /// <summary>A non-zero Gauche result with its description.</summary>
        private class Fault : Exception
        {
            public string Result;
            public Fault(string strResult, string strDescription) : base(strDescription) { Result = strResult; }
        }

        private static int Main()
        {
            MemoryStream input = new MemoryStream();
            Console.OpenStandardInput().CopyTo(input);
            string[] f = Encoding.UTF8.GetString(input.ToArray()).Split('\0');
            Func<int, string> arg = i => i < f.Length ? f[i] : "";
            string strKey = EvlatroCredentialCache.m_strCredentialCacheKey + arg(1), strIPs = "";
            string[] answer;
            switch (f[0])
            {
                case "gauche":
                    answer = new[] { "0", Gauche(arg(1)) };
                    break;
                case "CC_Cache":
                    EvlatroCredentialCache.getCredentialCacheGroupIPs(arg(1), ref strIPs);
                    answer = new[] { EvlatroCredentialCache.saveCredentials(arg(1), arg(2), arg(3), strIPs).ToString() };
                    break;
                case "CC_CacheGroupIPList":
                    answer = new[] { EvlatroCredentialCache.setCredentialCacheGroupIPs(arg(1), arg(2)).ToString() };
                    break;
                case "CC_FetchV":
                    EvlatroCredentialRecord rec;
                    int iRet = EvlatroCredentialCache.getCredentials(arg(1), out rec);
                    answer = iRet == 0 ? new[] { "0", rec.getUserName(), rec.getPassword() } : new[] { iRet.ToString() };
                    break;
                case "CC_FetchGroupIPList":
                    answer = new[] { EvlatroCredentialCache.getCredentialCacheGroupIPs(arg(1), ref strIPs).ToString(), strIPs };
                    break;
                case "CC_Clear":
                    bool bFound = Registry.LocalMachine.OpenSubKey(strKey) != null;
                    if (bFound)
                    {
                        Registry.LocalMachine.DeleteSubKeyTree(strKey);
                    }
                    answer = new[] { bFound ? "0" : "1" };
                    break;
                default:
                    answer = new[] { "1" };
                    break;
            }
            byte[] output = Encoding.UTF8.GetBytes(string.Join("\0", answer) + "\0");
            Console.OpenStandardOutput().Write(output, 0, output.Length);
            return 0;
        }

        /// <summary>Answers one Gauche command: the reply's command element holds the response
        /// element and the command's data.</summary>
        private static string Gauche(string strRequest)
        {
            XmlDocument reply = new XmlDocument();
            reply.LoadXml("<gauche version=\"1.0\"><command/></gauche>");
            m_reply = (XmlElement)reply.DocumentElement.FirstChild;
            string strResult = "0", strDescription = "Operation succeeded";
            string strPath = Environment.GetEnvironmentVariable("HOST_STANDIN_STATE");
            try
            {
                XmlDocument request = new XmlDocument();
                request.LoadXml(strRequest);
                XmlElement cmd = (XmlElement)request.DocumentElement.FirstChild;
                m_reply.SetAttribute("method", cmd.GetAttribute("method"));
                m_state = new XmlDocument();
                m_state.Load(strPath);
                Answer(cmd.GetAttribute("method"), cmd);
                if (m_bChanged)
                {
                    m_state.Save(strPath);
                }
            }
            catch (Exception ex)
            {
                m_reply.InnerXml = "";
                strResult = ex is Fault ? ((Fault)ex).Result : c_strBadCommand;
                strDescription = ex.Message;
            }
            XmlElement response = reply.CreateElement("response");
            response.SetAttribute("result", strResult);
            response.SetAttribute("description", strDescription);
            m_reply.PrependChild(response);
            return reply.OuterXml;
        }

        private static void Answer(string strMethod, XmlElement cmd)
        {
            Func<string, string> a = cmd.GetAttribute;
            XmlElement host = m_state.DocumentElement["host"];
            XmlElement group, snap, conn;
            switch (strMethod)
            {
                case "getsysteminfo":
                    Add(m_reply, "info", "localIqn", host.GetAttribute("iqn"));
                    foreach (XmlElement adapter in Kids(host, "fcadapter"))
                    {
                        m_reply.AppendChild(m_reply.OwnerDocument.ImportNode(adapter, true));
                    }
                    break;
                case "getserverinfo":
                    foreach (XmlElement server in Kids(Login(cmd).ParentNode, "server"))
                    {
                        XmlElement s = Add(m_reply, "server", "authGroup", server.GetAttribute("name"),
                            "iscsiEnabled", Bool(server, "iscsiEnabled"), "fcEnabled", Bool(server, "fcEnabled"));
                        if (server.HasAttribute("iqn"))
                        {
                            s.SetAttribute("iqn", server.GetAttribute("iqn"));
                        }
                        XmlElement fc = Add(s, "fibrechannel");
                        foreach (XmlElement port in Kids(server, "port"))
                        {
                            fc.AppendChild(m_reply.OwnerDocument.ImportNode(port, true));
                        }
                    }
                    break;
                case "testcredentials":
                    Add(m_reply, "adminGroup", "permissions", Login(cmd).GetAttribute("permissions"));
                    break;
                case "getgroupinfo":
                    Add(m_reply, "group", "name", ((XmlElement)Login(cmd).ParentNode).GetAttribute("name"));
                    break;
                case "discoverudp":
                    foreach (XmlElement g in Kids(m_state.DocumentElement, "group"))
                    {
                        foreach (XmlElement node in Kids(g, "node"))
                        {
                            if (Reaches(node.GetAttribute("address"), a("ipmask"), a("ipsubnet")))
                            {
                                Add(m_reply, "nsm", "systemId", g.GetAttribute("name"), "ipAddress", node.GetAttribute("address"));
                            }
                        }
                    }
                    break;
                case "getvolumeinfo":
                    group = (XmlElement)Login(cmd).ParentNode;
                    List<XmlElement> volumes = Kids(group, "volume").Where(v => a("volumename") == "" || v.GetAttribute("name") == a("volumename")).ToList();
                    if (volumes.Count == 0)
                    {
                        throw new Fault(c_strNotFound, "Volume not found: " + a("volumename"));
                    }
                    foreach (XmlElement volume in volumes)
                    {
                        XmlElement v = Add(m_reply, "volume", "name", volume.GetAttribute("name"), "groupName", group.GetAttribute("name"), "isPrimary", Bool(volume, "isPrimary", "true"));
                        if (int.Parse(a("searchdepth")) >= 2)
                        {
                            foreach (XmlElement s in Kids(volume, "snapshot"))
                            {
                                AddSnapshot(v, s);
                            }
                        }
                    }
                    break;
                case "getsnapshotinfo":
                    group = (XmlElement)Login(cmd).ParentNode;
                    string[] names = a("snapshotname").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    List<XmlElement> snaps = Snapshots(group).Where(s => names.Length == 0 || names.Contains(s.GetAttribute("name"))).ToList();
                    if (snaps.Count == 0)
                    {
                        throw new Fault(c_strNotFound, "Snapshot not found: " + a("snapshotname"));
                    }
                    snaps.ForEach(s => AddSnapshot(m_reply, s));
                    break;
                case "assignvolumetoserver":
                    group = (XmlElement)Login(cmd).ParentNode;
                    snap = Find(Snapshots(group), a("volumename"));
                    Find(Kids(group, "server"), a("servername"));
                    XmlElement assignment = Kids(snap, "assignment").FirstOrDefault(x => x.GetAttribute("server") == a("servername")) ?? Add(snap, "assignment", "server", a("servername"));
                    assignment.SetAttribute("access", "rw");
                    assignment.SetAttribute("transport", a("transport"));
                    m_bChanged = true;
                    break;
                case "unassignvolume":
                case "unassignvolumetoserver":
                    group = (XmlElement)Login(cmd).ParentNode;
                    snap = Find(Snapshots(group), a("volumename"));
                    Func<XmlElement, bool> match = x => IsThisHost(group, x.GetAttribute("server"));
                    if (strMethod == "unassignvolumetoserver")
                    {
                        Find(Kids(group, "server"), a("servername"));
                        match = x => x.GetAttribute("server") == a("servername");
                    }
                    List<XmlElement> gone = Kids(snap, "assignment").Where(match).ToList();
                    if (gone.Count == 0)
                    {
                        throw new Fault(c_strNothingDone, "The snapshot is not assigned to that server");
                    }
                    gone.ForEach(x => snap.RemoveChild(x));
                    m_bChanged = true;
                    break;
                case "connectvolume":
                    group = (XmlElement)Login(cmd).ParentNode;
                    snap = Find(Snapshots(group), a("volumename"));
                    XmlElement assigned = Kids(snap, "assignment").FirstOrDefault(x => IsThisHost(group, x.GetAttribute("server")));
                    if (assigned == null)
                    {
                        throw new Fault(c_strNotAssigned, "The snapshot is not assigned to this host: " + a("volumename"));
                    }
                    if (Connection(group.GetAttribute("name"), a("volumename")) != null)
                    {
                        throw new Fault(c_strNothingDone, "The snapshot is already connected: " + a("volumename"));
                    }
                    Add(host, "connection", "group", group.GetAttribute("name"), "volume", a("volumename"),
                        "device", @"\\?\Volume{" + Guid.NewGuid() + @"}\", "target", m_strNsm, "persistent", a("persistent"),
                        "transport", assigned.GetAttribute("transport"), "mountpoint", "");
                    m_bChanged = true;
                    break;
                case "mountvolume":
                    conn = Connection(a("groupname"), a("volumename"));
                    if (conn == null)
                    {
                        throw new Fault(c_strNotConnected, "The snapshot is not connected to this host: " + a("volumename"));
                    }
                    if (string.Equals(conn.GetAttribute("mountpoint"), a("mountpoint"), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Fault(c_strNothingDone, "The snapshot is already mounted at " + a("mountpoint"));
                    }
                    if (conn.GetAttribute("mountpoint") != "" && a("overridemountpoint") != "1")
                    {
                        throw new Fault(c_strBadCommand, "The snapshot is mounted at " + conn.GetAttribute("mountpoint"));
                    }
                    Dismount(conn);
                    group = Find(Kids(m_state.DocumentElement, "group"), a("groupname"));
                    snap = Find(Snapshots(group), a("volumename"));
                    Directory.CreateDirectory(Local(a("mountpoint")));
                    foreach (XmlElement file in Kids(snap, "file"))
                    {
                        string strFile = Path.Combine(Local(a("mountpoint")), Local(file.GetAttribute("path")));
                        Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                        File.WriteAllText(strFile, file.InnerText);
                        File.SetLastWriteTime(strFile, DateTime.Parse(snap.GetAttribute("created"), CultureInfo.InvariantCulture));
                    }
                    conn.SetAttribute("mountpoint", a("mountpoint"));
                    m_bChanged = true;
                    break;
                case "getlocalvolumes":
                    XmlElement list = Add(m_reply, "local_volumes");
                    foreach (XmlElement c in Kids(host, "connection"))
                    {
                        XmlElement v = Add(list, "volume", "targetVolume", c.GetAttribute("volume"), "managementGroup", c.GetAttribute("group"),
                            "busType", c.GetAttribute("transport") == "fc" ? "FIBRE" : "ISCSI");
                        Add(v, "target", "address", c.GetAttribute("target"));
                        Add(v, "mount", "path", c.GetAttribute("mountpoint"), "volume", c.GetAttribute("device"));
                    }
                    break;
                case "dismountvolume":
                    conn = Kids(host, "connection").FirstOrDefault(c => c.GetAttribute("mountpoint") != "" &&
                        string.Equals(c.GetAttribute("mountpoint"), a("mountpoint"), StringComparison.OrdinalIgnoreCase));
                    if (conn == null)
                    {
                        throw new Fault(c_strNothingMounted, "Nothing is mounted at " + a("mountpoint"));
                    }
                    Dismount(conn);
                    m_bChanged = true;
                    break;
                case "disconnectlocalvolume":
                    conn = Kids(host, "connection").FirstOrDefault(c => c.GetAttribute("device") == a("volumename"));
                    if (conn == null)
                    {
                        throw new Fault(c_strNotConnected, "No connected volume " + a("volumename"));
                    }
                    Dismount(conn);
                    host.RemoveChild(conn);
                    m_bChanged = true;
                    break;
                case "getautomountpolicy":
                    Add(m_reply, "mountpoint", "path", EVLATRORegistry.RecoveryMgr_GetAutoMountDirectory());
                    RegistryKey policies = Registry.LocalMachine.OpenSubKey(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManagerAutoMount);
                    foreach (string strGroup in policies == null ? new string[0] : policies.GetSubKeyNames())
                    {
                        // Mono's registry gives key names back lowercased: the names are spelt as
                        // the storage system spells its groups and volumes.
                        group = Kids(m_state.DocumentElement, "group").FirstOrDefault(x => Same(x, strGroup));
                        XmlElement g = Add(m_reply, "group", "name", group == null ? strGroup : group.GetAttribute("name"));
                        foreach (string strVolume in policies.OpenSubKey(strGroup).GetSubKeyNames())
                        {
                            XmlElement volume = group == null ? null : Kids(group, "volume").FirstOrDefault(x => Same(x, strVolume));
                            int iRetention;
                            bool bPaused, bRemote;
                            string strMessage;
                            EVLATRORegistry.RecoveryMgr_GetAutoMountPolicy(strGroup, strVolume, out iRetention, out bPaused, out strMessage, out bRemote);
                            Add(g, "volume", "name", volume == null ? strVolume : volume.GetAttribute("name"), "retentionCount", iRetention.ToString(),
                                "paused", bPaused ? "true" : "false", "remote", bRemote ? "true" : "false");
                        }
                    }
                    break;
                default:
                    throw new Fault(c_strBadCommand, "Unsupported command: " + strMethod);
            }
        }

        /// <summary>Returns the user of the first login whose nsm address is a node of a group.</summary>
        private static XmlElement Login(XmlElement cmd)
        {
            foreach (XmlElement login in Kids(cmd, "login"))
            {
                foreach (XmlElement group in Kids(m_state.DocumentElement, "group"))
                {
                    if (Kids(group, "node").Any(n => n.GetAttribute("address") == login.GetAttribute("nsm")))
                    {
                        m_strNsm = login.GetAttribute("nsm");
                        XmlElement user = Kids(group, "user").FirstOrDefault(u => u.GetAttribute("name") == login.GetAttribute("username"));
                        if (user == null || user.GetAttribute("password") != login.GetAttribute("password"))
                        {
                            throw new Fault(c_strLoginFailed, "Login failed for user " + login.GetAttribute("username"));
                        }
                        return user;
                    }
                }
            }
            throw new Fault(c_strNoManager, "No manager answers at the login addresses");
        }

        /// <summary>A node answers discovery if it is on this machine or in the subnet asked for.</summary>
        private static bool Reaches(string strAddress, string strMask, string strSubnet)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(strAddress, out ip))
            {
                return false;
            }
            if (IPAddress.IsLoopback(ip))
            {
                return true;
            }
            byte[] addr = ip.GetAddressBytes(), mask = IPAddress.Parse(strMask).GetAddressBytes(), net = IPAddress.Parse(strSubnet).GetAddressBytes();
            return Enumerable.Range(0, 4).All(i => (addr[i] & mask[i]) == (net[i] & mask[i]));
        }

        /// <summary>True if the named server of the group has this host's iSCSI name or one of its FC ports.</summary>
        private static bool IsThisHost(XmlElement group, string strServer)
        {
            XmlElement host = m_state.DocumentElement["host"];
            XmlElement server = Kids(group, "server").FirstOrDefault(s => s.GetAttribute("name") == strServer);
            if (server == null)
            {
                return false;
            }
            IEnumerable<string> ports = Kids(host, "fcadapter").SelectMany(ad => Kids(ad, "port")).Select(p => p.GetAttribute("WWPN").ToUpper());
            return (server.GetAttribute("iqn") != "" && string.Equals(server.GetAttribute("iqn"), host.GetAttribute("iqn"), StringComparison.OrdinalIgnoreCase)) ||
                Kids(server, "port").Any(p => ports.Contains(p.GetAttribute("WWPN").ToUpper()));
        }

        /// <summary>Adds a snapshot element with its set, permissions and this host's sessions.</summary>
        private static void AddSnapshot(XmlElement parent, XmlElement snap)
        {
            XmlElement volume = (XmlElement)snap.ParentNode, group = (XmlElement)volume.ParentNode;
            XmlElement host = m_state.DocumentElement["host"];
            XmlElement s = Add(parent, "snapshot", "groupName", group.GetAttribute("name"), "name", snap.GetAttribute("name"),
                "volumeName", volume.GetAttribute("name"), "isPrimary", Bool(snap, "isPrimary", "true"), "description", snap.GetAttribute("description"),
                "applicationManaged", Bool(snap, "applicationManaged"), "created", snap.GetAttribute("created"), "deleting", Bool(snap, "deleting"));
            if (snap.HasAttribute("applicationManagedBy"))
            {
                s.SetAttribute("applicationManagedBy", snap.GetAttribute("applicationManagedBy"));
            }
            List<XmlElement> assignments = Kids(snap, "assignment").ToList();
            if (assignments.Count > 0)
            {
                s.SetAttribute("Transport", assignments[0].GetAttribute("transport") == "fc" ? "FC" : "iSCSI");
            }
            foreach (XmlElement member in Kids(snap, "member"))
            {
                Add(s, "associatedSnapshot", "name", member.GetAttribute("name"));
            }
            foreach (XmlElement x in assignments)
            {
                Add(s, "permission", "access", x.GetAttribute("access"), "authGroup", x.GetAttribute("server"));
            }
            XmlElement conn = Connection(group.GetAttribute("name"), snap.GetAttribute("name"));
            if (conn != null && conn.GetAttribute("transport") == "fc")
            {
                XmlElement session = Add(s, "fcsession", "volumeStatus", "connected");
                foreach (XmlElement adapter in Kids(host, "fcadapter"))
                {
                    foreach (XmlElement port in Kids(adapter, "port"))
                    {
                        Add(session, "initiator", "PID", port.GetAttribute("PID"), "WWNN", adapter.GetAttribute("WWN"), "WWPN", port.GetAttribute("WWPN"));
                    }
                }
            }
            else if (conn != null)
            {
                Add(s, "session", "status", "connected", "targetAddress", conn.GetAttribute("target"), "iqn", host.GetAttribute("iqn"));
            }
        }

        /// <summary>Takes the snapshot's files out of its mount folder, leaving the empty folder.</summary>
        private static void Dismount(XmlElement conn)
        {
            string strDir = Local(conn.GetAttribute("mountpoint"));
            if (strDir != "" && Directory.Exists(strDir))
            {
                foreach (string strFile in Directory.GetFiles(strDir))
                {
                    File.Delete(strFile);
                }
                foreach (string strSub in Directory.GetDirectories(strDir))
                {
                    Directory.Delete(strSub, true);
                }
            }
            conn.SetAttribute("mountpoint", "");
        }

        private static XmlElement Connection(string strGroup, string strSnapshot)
        {
            return Kids(m_state.DocumentElement["host"], "connection").FirstOrDefault(c => c.GetAttribute("group") == strGroup && c.GetAttribute("volume") == strSnapshot);
        }

        private static IEnumerable<XmlElement> Snapshots(XmlElement group)
        {
            return Kids(group, "volume").SelectMany(v => Kids(v, "snapshot"));
        }

        private static XmlElement Find(IEnumerable<XmlElement> items, string strName)
        {
            XmlElement e = items.FirstOrDefault(x => x.GetAttribute("name") == strName);
            if (e == null)
            {
                throw new Fault(c_strNotFound, "Object not found: " + strName);
            }
            return e;
        }

        private static bool Same(XmlElement e, string strName)
        {
            return string.Equals(e.GetAttribute("name"), strName, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<XmlElement> Kids(XmlNode parent, string strName)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == strName).ToList();
        }

        private static XmlElement Add(XmlNode parent, string strName, params string[] attributes)
        {
            XmlElement e = (parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(strName);
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                e.SetAttribute(attributes[i], attributes[i + 1]);
            }
            parent.AppendChild(e);
            return e;
        }

        private static string Bool(XmlElement e, string strAttribute, string strDefault = "false")
        {
            return e.HasAttribute(strAttribute) ? (e.GetAttribute(strAttribute) == "true" ? "true" : "false") : strDefault;
        }

        /// <summary>A Windows path as this machine writes it ('/' separators off Windows).</summary>
        private static string Local(string strPath)
        {
            return Path.DirectorySeparatorChar == '/' ? strPath.Replace('\\', '/') : strPath;
        }
    }
}

/*
 * Wraps the native Gauche.dll entry point, which takes one XML command string and returns one XML
 * response string, and builds every storage operation on it. Each operation builds a gauche
 * version 1.0 document holding a single command element, with caller values escaped into its
 * attributes. Most operations also append one login element per cluster address before sending the
 * document through InvokeCommand. They then turn the response's single response element into a
 * ReturnInfo with ParseResponseBlockForResultCode. Query methods hand the raw response back to the
 * caller or walk it into lists of initiators, auth groups, addresses or volume associations. No
 * state is kept between calls; FindVolumesSets caches per-server responses only within one call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using NorlaTor;

namespace FenvoLio
{
    /// <summary>
    /// The class for interfacing with the horizon gauche component.
    /// </summary>
    internal class Gauche
    {
        /// <summary>
        /// Sends one command string, marshalled as UTF-16, to the native library and returns a
        /// pointer to the response text through outputPtr. InvokeCommand is the only caller, and it
        /// judges the outcome from the response text rather than from this int.
        /// </summary>
        [DllImport("Gauche.dll")]
        static extern private int executeStdWOutput([MarshalAs(UnmanagedType.LPWStr)] string strInput, out IntPtr outputPtr);

        /// <summary>
        /// Points the native library's own debug logging at the given file path;
        /// StartGaucheDebugLog forwards to it and returns its int result unchanged.
        /// </summary>
        [DllImport("Gauche.dll")]
        extern private static int ConnectDebugLog([MarshalAs(UnmanagedType.LPWStr)] string strFilePath);

        /// <summary>
        /// Ends the native debug logging begun by ConnectDebugLog; it is reached through
        /// StopGaucheDebugLog.
        /// </summary>
        [DllImport("Gauche.dll")]
        extern private static int DisconnectDebugLog();

        //basic wrapper around horizon gauche
        internal static ReturnInfo InvokeCommand(XmlDocument inDoc, out XmlDocument outDoc)
        {
            // The returned ReturnInfo reports only failures of the native call or of parsing; the
            // command's own result code stays inside outDoc, which is why callers follow a
            // successful call with ParseResponseBlockForResultCode. outDoc is created before the
            // try, so callers always receive a non-null document, which is empty when the call
            // failed.
            ReturnInfo ri = new ReturnInfo();
            outDoc = new XmlDocument();
            try
            {
                IntPtr res;
                // From here on this method owns the native buffer that res points to.
                executeStdWOutput(inDoc.OuterXml, out res);
                // The text must be copied into a managed string before the buffer is released on
                // the next line; after that, res must not be read again.
                string resString = Marshal.PtrToStringUni(res);
                // Releases the response buffer with the COM task allocator, which is how the
                // native call hands ownership to the caller.
                Marshal.FreeCoTaskMem(res);
                // A response that is not well-formed XML throws here and is reported as
                // Code.Exception, with outDoc left empty.
                outDoc.LoadXml(resString);

                XmlDocument logDoc = new XmlDocument();
                // The command is reparsed into a separate document, so masking passwords for the
                // log never changes inDoc, which the caller still holds.
                logDoc.LoadXml(inDoc.OuterXml);
                // Each login element carries one cluster address and its credentials, as built by
                // AppendLoginNode, so every one of them is masked.
                foreach (XmlNode loginNode in logDoc.GetElementsByTagName("login"))
                {
                    XmlNode passwordNode = loginNode.Attributes.GetNamedItem("password");
                    if (passwordNode != null)
                    {
                        // The password is replaced by a fixed run of dots, so the log shows that a
                        // password was sent but not its value or length.
                        passwordNode.Value = "..............";
                    }
                }

                // Logs the masked command together with the raw response text; the response is
                // logged as received, without any masking.
                Common.LogMessage("Gauche Execute...\r\n***********************************\r\n" +
                            "GaucheCommand:\r\n" + logDoc.OuterXml + "\r\n\r\n" +
                            "Gauche Response:\r\n" + resString + "\r\n" +
                            "***********************************\r\n\r\n");
            }
            catch (Exception ex)
            {
                // Any failure in the native call, the string copy or either XML parse lands here;
                // the message comes from the exception, not from the library.
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Pairs with StopGaucheDebugLog; the int is the native library's result, passed through
        /// without interpretation.
        /// </summary>
        internal static int StartGaucheDebugLog(string strFilePath)
        {
            return ConnectDebugLog(strFilePath);
        }

        /// <summary>
        /// Stops the native debug log started by StartGaucheDebugLog and passes its int result back
        /// unchanged.
        /// </summary>
        internal static int StopGaucheDebugLog()
        {
            return DisconnectDebugLog();
        }

        /// <summary>
        /// Turns the result attribute text of a response into the number stored in
        /// ReturnInfo.GaucheErrorCode. Null or empty text gives 0. Hex text is tried first, then
        /// decimal. Anything else, or a conversion that fails, gives the fixed value 0x80001001.
        /// </summary>
        internal static uint ExtractGaucheResult(string strResult)
        {
            uint uRes = 0;

            // Empty input returns 0, the same value a numeric result of 0 would give, and is
            // logged only as a message, not as an error.
            if (String.IsNullOrEmpty(strResult))
            {
                Common.LogMessage("ExtractGaucheResult - string is null or empty, return 0");
                return uRes;
            }

            try
            {
                // Hex is checked before decimal, so text that EVLATROUtils.IsAHexNumber accepts
                // never reaches the decimal branch; if HexToUInt32 then fails, control falls
                // through to the fixed error value.
                if (EVLATROUtils.IsAHexNumber(strResult))
                {
                    if (EVLATROUtils.HexToUInt32(strResult, ref uRes))
                    {
                        return uRes;
                    }
                }
                else if (EVLATROUtils.IsANumber(strResult))
                {
                    // Convert.ToUInt32 throws OverflowException for values above 4294967295, for
                    // example "5000000000"; the catch below logs it and the method returns
                    // 0x80001001.
                    uRes = Convert.ToUInt32(strResult);
                    return uRes;
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }

            Common.LogMessage("Gauche result not a valid value: " + strResult);
            // Reached for text that is neither form, or that could not be converted.
            return 0x80001001;
        }

        /// <summary>
        /// Reads the result attribute of the single response element in a returned document and
        /// maps it to a ReturnInfo code. A result of "0" leaves the freshly constructed ReturnInfo
        /// untouched. Any other value fills GaucheErrorCode, GaucheErrorDescription and message
        /// from the response.
        /// </summary>
        internal static ReturnInfo ParseResponseBlockForResultCode(XmlDocument outDoc)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                XmlNodeList nodes = outDoc.DocumentElement.GetElementsByTagName("response");
                // Zero or several response elements are treated as a malformed reply, rather than
                // picking one of them.
                if (nodes.Count != 1)
                {
                    ri.code = ReturnInfo.Code.XmlParserError;
                }
                else
                {
                    // A response element without a result attribute makes GetNamedItem return
                    // null, so reading Value throws and the catch reports Code.Exception; the
                    // description attribute below behaves the same.
                    string strResult = nodes[0].Attributes.GetNamedItem("result").Value;
                    // The result is compared as text, so only the exact string "0" counts as
                    // success; "00" or "0x0" would be mapped as an error.
                    if (strResult != "0")
                    {
                        ri.code = ReturnInfo.Code.GaucheError;
                        ri.GaucheErrorCode = Gauche.ExtractGaucheResult(strResult);
                        ri.GaucheErrorDescription = nodes[0].Attributes.GetNamedItem("description").Value;
                        // The mapping matches exact strings: "4" and "80001013" become
                        // NothingFound, "1" becomes NothingDone, "80001011" becomes
                        // GaucheCredentialsFailed, and every other non-zero text stays
                        // GaucheError. Callers such as GetServerInfo treat all of these as not Success
                        // and skip parsing the body.
                        if (strResult == "4" || strResult == "80001013")
                        {
                            ri.code = ReturnInfo.Code.NothingFound;
                        }
                        else if (strResult == "1")
                        {
                            ri.code = ReturnInfo.Code.NothingDone;
                        }
                        else if (strResult == "80001011")
                        {
                            ri.code = ReturnInfo.Code.GaucheCredentialsFailed;
                        }
                        else
                        {
                            ri.code = ReturnInfo.Code.GaucheError;
                        }

                        // The message is the description attribute alone, read a second time from
                        // the same node.
                        ri.message = String.Format("{0}" , nodes[0].Attributes.GetNamedItem("description").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Runs getlocalvolumes with searchdepth 1, without login elements, and gives the raw
        /// response to the caller through outDoc. DisconnectSnapshot(group, snapshot) walks the
        /// volume elements of that response.
        /// </summary>
        internal static ReturnInfo GetLocalVolumes(ref XmlDocument outDoc)
        {
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='getlocalvolumes' searchdepth='1'></command></gauche>";
                doc.LoadXml(strCommand);
                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Dismount volume using Gauche.
        /// </summary>
        internal static ReturnInfo DismountVolume(string path)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                // SecurityElement.Escape turns quotes, ampersands and angle brackets into
                // entities, so the path cannot end the single-quoted mountpoint attribute early;
                // for example, a path containing a' is sent as a&apos;.
                string strCommand = "<gauche version='1.0'><command method='dismountvolume' mountpoint='"
                    + SecurityElement.Escape(path) + "'></command></gauche>";

                XmlDocument doc = new XmlDocument();
                XmlDocument outDoc;
                doc.LoadXml(strCommand);
                // No login element is appended, so no cluster credentials travel with this
                // command.
                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    // The transport-level result is replaced by the command's own result, so the
                    // caller sees NothingFound, GaucheError and so on directly.
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Disconnects one locally connected volume. It is named by the mount volume name reported
        /// in the local volume listing, not by the snapshot's cluster name; the two-argument
        /// overload resolves that name first.
        /// </summary>
        internal static ReturnInfo DisconnectSnapshot(string mountVolume)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                string strCommand = "<gauche version='1.0'><command method='disconnectlocalvolume' volumename='"
                    + SecurityElement.Escape(mountVolume) + "'></command></gauche>";
                XmlDocument doc = new XmlDocument();
                XmlDocument outDoc;
                doc.LoadXml(strCommand);
                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Finds the first local volume whose targetVolume equals snapshot and whose
        /// managementGroup equals group, both compared case-sensitively, and disconnects every
        /// non-empty mount volume listed under it. If nothing matches, the Success result from
        /// GetLocalVolumes is returned unchanged. When several mounts exist, ri holds only the last
        /// disconnect's result.
        /// </summary>
        internal static ReturnInfo DisconnectSnapshot(string group, string snapshot)
        {
            ReturnInfo ri = new ReturnInfo();

            XmlDocument outDoc = null;
            // A failed listing is returned at once, so outDoc is never walked in that case.
            ri = Gauche.GetLocalVolumes(ref outDoc);
            if (ri.code != ReturnInfo.Code.Success)
            {
                return ri;
            }

            try
            {
                //find snapshot and connected volume that we care about
                XmlNodeList list = outDoc.DocumentElement.GetElementsByTagName("volume");
                foreach (XmlNode li in list)
                {
                    // A volume element lacking targetVolume or managementGroup throws here and
                    // ends the whole search with Code.Exception.
                    string targetVolume = li.Attributes.GetNamedItem("targetVolume").Value;
                    if (targetVolume != snapshot)
                    {
                        continue;
                    }

                    string managementGroup = li.Attributes.GetNamedItem("managementGroup").Value;
                    if (managementGroup != group)
                    {
                        continue;
                    }

                    foreach (XmlNode childNode in li.ChildNodes)
                    {
                        if (childNode.Name == "mount")
                        {
                            string strMountDevice = childNode.Attributes.GetNamedItem("volume").Value;
                            if (!string.IsNullOrEmpty(strMountDevice))
                            {
                                // Calls the one-argument overload with the mount's volume name;
                                // each call overwrites ri.
                                ri = Gauche.DisconnectSnapshot(strMountDevice);
                            }
                        }
                    }
                    // Only the first matching volume is processed, even if the listing holds more
                    // volumes with the same target and group.
                    break;
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }

            return ri;
        }

        internal static void AppendLoginNode(ref XmlDocument inDoc, ref XmlNode command, string ips, string strUserName, string strPassword)
        {
            // Adds one login child to command for each address in ips, split on ';', all with the
            // same username and password; for "hostA;hostB" two login elements are appended, with
            // nsm set to hostA and hostB. Null or empty ips adds nothing, so the command goes out
            // without credentials. An empty segment, as in "hostA;;hostB", still yields a login
            // with an empty nsm. Errors are only logged, and the caller continues with whatever
            // logins were added.
            if (string.IsNullOrEmpty(ips))
            {
                return;
            }

            try
            {
                string[] ip = ips.Split(';');
                foreach (string s in ip)
                {
                    // Nodes are created by inDoc, the document that owns command, because a node
                    // created by another document could not be appended to it.
                    XmlNode loginNode = inDoc.CreateNode(XmlNodeType.Element, "login", null);
                    command.AppendChild(loginNode);

                    // Attributes are created as nodes and attached with SetNamedItem, which
                    // replaces an attribute of the same name rather than adding a duplicate.
                    XmlNode nodeAttribNsm = inDoc.CreateNode(XmlNodeType.Attribute, "nsm", null);
                    nodeAttribNsm.Value = s;
                    loginNode.Attributes.SetNamedItem(nodeAttribNsm);

                    XmlNode nodeAttribUserName = inDoc.CreateNode(XmlNodeType.Attribute, "username", null);
                    nodeAttribUserName.Value = strUserName;
                    loginNode.Attributes.SetNamedItem(nodeAttribUserName);

                    XmlNode nodeAttribPassword = inDoc.CreateNode(XmlNodeType.Attribute, "password", null);
                    nodeAttribPassword.Value = strPassword;
                    loginNode.Attributes.SetNamedItem(nodeAttribPassword);
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }
        }

        internal static ReturnInfo UnassignSnapshot(string ips, string strUserName, string strPassword, string snapshot)
        {
            ReturnInfo ri = new ReturnInfo();
            // An empty snapshot name returns the fresh ReturnInfo without calling the library, so
            // the caller gets the default result rather than an error.
            if (string.IsNullOrEmpty(snapshot))
            {
                return ri;
            }

            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='unassignvolume' volumename='"
                    + SecurityElement.Escape(snapshot) + "'></command></gauche>";
                doc.LoadXml(strCommand);
                // FirstChild is the command element, because the template string has no whitespace
                // or other node in front of it; the login elements must be attached there.
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo UnassignSnapshotFromServer(string serverName, string ips, string strUserName, string strPassword, string snapshot)
        {
            ReturnInfo ri = new ReturnInfo();
            // Either empty name returns the default ReturnInfo without any native call.
            if (string.IsNullOrEmpty(snapshot)) { return ri; }
            if (string.IsNullOrEmpty(serverName)) { return ri; }

            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                // This builds the same command that AssignSnapshotServer builds when assign is
                // false.
                string strCommand = "<gauche version='1.0'><command method='unassignvolumetoserver' volumename='" 
                    + SecurityElement.Escape(snapshot) + "' servername='" + SecurityElement.Escape(serverName) + "'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo MountSnapshot(string group, string snapshot, string mountPoint)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                // Names the mount point, the snapshot and the group. The forcecreate and
                // overridemountpoint values are fixed at '0' and '1' on every call and cannot be
                // set by the caller; no login element is appended.
                string strCommand = "<gauche version='1.0'><command method='mountvolume' mountpoint='"
                    + SecurityElement.Escape(mountPoint) + "' volumename='" 
                    + SecurityElement.Escape(snapshot) + "' groupname='" 
                    + SecurityElement.Escape(group) + "' forcecreate='0' overridemountpoint='1'></command></gauche>";
                XmlDocument doc = new XmlDocument();
                XmlDocument outDoc;
                doc.LoadXml(strCommand);
                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Get snapshot info for snapshot name
        /// </summary>
        /// <param name="outDoc"></param>
        /// <param name="strSnapshotName"></param>
        /// <returns></returns>
        internal static ReturnInfo GetSnapshotInfo(ref XmlDocument outDoc, string strIPAddrList, string strUserName, string strPassword, string strSnapshotName)
        {
            // Always asks with searchdepth 1 and no verbose attribute; the seven-argument overload
            // lets the caller choose both.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strNameAttribute = "";
                // Without a name, the snapshotname attribute is left out altogether instead of
                // being sent empty.
                if (strSnapshotName != null && strSnapshotName.Length > 0)
                {
                    strNameAttribute = "snapshotname=" + "\'" + SecurityElement.Escape(strSnapshotName) + "\'";
                }
                // strNameAttribute is either empty or a complete attribute with its quotes, so the
                // template is well-formed in both cases.
                string strCommand = "<gauche version='1.0'><command method='getsnapshotinfo' searchdepth='1' " + strNameAttribute + "></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, strIPAddrList, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (XmlException ex)
            {
                // SecurityElement.Escape does not remove characters XML forbids, such as control
                // characters, so a name containing one makes LoadXml throw XmlException; that case
                // gets its own message naming the snapshot. InvokeCommand catches its own parse
                // errors, so those never arrive here.
                ri.code = ReturnInfo.Code.Exception;
                ri.message = "GetSnapshotInfo Failed - unsupported snapshot name: " + strSnapshotName;
                Common.LogError(ex);
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Get snapshot info for snapshot name
        /// </summary>
        /// <param name="outDoc"></param>
        /// <param name="strSnapshotName"></param>
        /// <returns></returns>
        internal static ReturnInfo GetSnapshotInfo(ref XmlDocument outDoc, string strIPAddrList, string strUserName, string strPassword, string strSnapshotName, int iSearchDepth, int iVerbosity)
        {
            // Depth 0 is rejected before any XML is built; all other values, negative ones
            // included, are sent as given.
            if (iSearchDepth == 0)
            {
                Common.LogError("Gauche::GetSnapshotInfo - invalid search depth parameter 0");
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "SearchDepth");
            }

            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strNameAttribute;
                if (strSnapshotName != null && strSnapshotName.Length > 0)
                {
                    strNameAttribute = "snapshotname=" + "\'" + SecurityElement.Escape(strSnapshotName) + "\'";
                }
                else
                {
                    strNameAttribute = "";
                }
                // Example: depth 2, verbosity 1 and name s1 produce method='getsnapshotinfo'
                // searchdepth='2' verbose='1' snapshotname='s1'.
                string strCommand = "<gauche version='1.0'><command method='getsnapshotinfo'" 
                    + " searchdepth='" + iSearchDepth.ToString()
                    + "' verbose='" + iVerbosity.ToString() + "' "
                    + strNameAttribute + "></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, strIPAddrList, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (XmlException ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = "GetSnapshotInfo Failed - unsupported volume name: " + strSnapshotName;
                Common.LogError(ex);
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        public static List<string> ParseGetSnapshotInfoOutputForAssignedAuthGroups(XmlDocument pDoc, string strSnapshotName)
        {
            // Collects the authGroup value of every permission child under each snapshot element
            // whose name attribute equals strSnapshotName exactly. A null document or an empty
            // name gives an empty list. Snapshot elements without a name are skipped, and so are
            // permission elements without authGroup. If the name occurs on several snapshot
            // elements, their groups are concatenated, so a label can appear more than once.
            List<string> agList = new List<string>();

            if(pDoc == null)
            {
                return agList;
            }

            if (string.IsNullOrEmpty(strSnapshotName))
            {
                return agList;
            }

            //select all the snapshot nodes with the same name as the passed in one
            XmlNodeList list = pDoc.DocumentElement.GetElementsByTagName("snapshot");
            // GetElementsByTagName searches all depths, so snapshot elements anywhere in the
            // document are considered.
            foreach (XmlNode snapshotNode in list)
            {
                XmlNode nameNode = snapshotNode.Attributes.GetNamedItem("name");

                if (nameNode == null)
                {
                    continue;
                }

                string name = nameNode.Value;

                if (name != strSnapshotName)
                {
                    continue;
                }

                XmlNodeList childNodeList = snapshotNode.ChildNodes;

                // Only direct children named permission count; deeper descendants are not
                // searched.
                foreach (XmlNode childNode in childNodeList)
                {
                    if (childNode.Name == "permission")
                    {
                        XmlNode permissionAuthGroupNode = childNode.Attributes.GetNamedItem("authGroup");

                        if (permissionAuthGroupNode == null)
                        {
                            continue;
                        }

                        string strAuthGroupLabel = permissionAuthGroupNode.Value;

                        agList.Add(strAuthGroupLabel);
                    }
                }
            }

            return agList;
        }

        /// <summary>
        /// Get volume info for volume name
        /// 
        /// Returns list of domain info underneath /gauche/command/local_volumes/volume
        /// 
        /// Note - this will only return non snapshot volumes and related info
        /// 
        /// </summary>
        /// <param name="outDoc"></param>
        /// <param name="strVolumeName"></param>
        /// <returns></returns>
        internal static ReturnInfo GetVolumeInfo(ref XmlDocument outDoc, string ips, string strUserName, string strPassword, string strVolumeName, int iSearchdepth, int iVerbosity)
        {
            // Built the same way as the seven-argument GetSnapshotInfo, but with getvolumeinfo and
            // a volumename attribute; unlike that method, it sends a search depth of 0 as given.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strNameAttribute;
                if (strVolumeName != null && strVolumeName.Length > 0)
                {
                    strNameAttribute = "volumename=" + "\'" + SecurityElement.Escape(strVolumeName) + "\'";
                }
                else
                {
                    strNameAttribute = "";
                }
                string strCommand = "<gauche version='1.0'><command method='getvolumeinfo'"
                    + " searchdepth='" + iSearchdepth.ToString()
                    + "' verbose='" + iVerbosity.ToString() + "' "
                    + strNameAttribute + "></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (XmlException ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message ="GetSnapshotInfo Failed - unsupported volume name: " + strVolumeName;
                Common.LogError(ex);
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo ConnectSnapshot(string ips, string strUserName, string strPassword, string snapshot, bool bPersistent)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                // Sends a connectvolume command for the snapshot, with login elements for every
                // address in ips; persistent is '1' when bPersistent is true and '0' otherwise.
                string strCommand = "<gauche version='1.0'><command method='connectvolume' volumename='" 
                    + SecurityElement.Escape(snapshot) + "' persistent='" 
                    + (bPersistent? "1" : "0") + "'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }


        internal static ReturnInfo AssignSnapshotServer(string ips, string strUserName, string strPassword, string snapshot, string server, Transport transport, bool assign)
        {
            // One method serves both directions. With assign true, the method value gains a
            // transport attribute: Transport.FC gives transport='fc', and every other Transport
            // value gives transport='iscsi'. With assign false, transport is ignored and the
            // command matches UnassignSnapshotFromServer's, though empty names are not rejected
            // first here.
            ReturnInfo ri = new ReturnInfo();
            string method;
            if (assign)
            {
                // The quotes are part of method because the transport attribute is spliced into
                // the same string; for example, assign with FC yields
                // method='assignvolumetoserver' transport='fc' in the command.
                method = "'assignvolumetoserver'";

                if (transport == Transport.FC)
                {
                    method += " transport='fc'";
                }
                else
                {
                    method += " transport='iscsi'";
                }
            }
            else
            {
                method = "'unassignvolumetoserver'";
            }

            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method=" 
                    + method + " volumename='" + SecurityElement.Escape(snapshot) 
                    + "' servername='" + SecurityElement.Escape(server) + "'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo GetLocalInitiatorList(out List<Initiator> localInitiatorList)
        {
            // Runs getsysteminfo without login elements and returns this machine's initiators. The
            // list holds at most one iSCSI initiator, taken from the first info element's
            // localIqn, followed by one FC initiator for each fcadapter child that has PID, WWPN
            // and state. The list is created before the try, so it is never null; if parsing fails
            // midway, it keeps the initiators added so far while ri reports Exception.
            ReturnInfo ri = new ReturnInfo();
            localInitiatorList = new List<Initiator>();

            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='getsysteminfo'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlDocument outDoc;

                ri = Gauche.InvokeCommand(doc, out outDoc);

                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = ParseResponseBlockForResultCode(outDoc);
                    if (ri.code == ReturnInfo.Code.Success)
                    {
                        // parse iqn
                        XmlNodeList nodeList_iscsi = outDoc.DocumentElement.GetElementsByTagName("info");
                        // Only the first info element is read, even if the response holds several.
                        if (nodeList_iscsi.Count >= 1)
                        {
                            XmlNode nodeInfo = nodeList_iscsi[0].Attributes.GetNamedItem("localIqn");

                            if (nodeInfo != null)
                            {
                                // The IQN is stored lowercased, while WWN and WWPN values below
                                // are stored uppercased, so case-sensitive comparisons against
                                // this list see these normalised forms.
                                string iqnName = nodeInfo.Value.ToLower();
                                localInitiatorList.Add(new Initiator(iqnName, true));

                                Common.LogMessage("GetLocalInitiatorList - found iSCSI initiator: " + iqnName);
                            }
                        }

                        XmlNodeList nodeList_fc = outDoc.DocumentElement.GetElementsByTagName("fcadapter");

                        if (nodeList_fc.Count >= 1)
                        {
                            foreach (XmlNode fc_node in nodeList_fc)
                            {
                                // The adapter's WWN becomes the node name shared by all of its
                                // ports; an adapter without a WWN attribute contributes no ports
                                // at all.
                                XmlNode WWNN_node = fc_node.Attributes.GetNamedItem("WWN");
                                if (WWNN_node != null)
                                {
                                    string currentWWNN = WWNN_node.Value.ToUpper();

                                    XmlNodeList fc_childNodeList = fc_node.ChildNodes;
                                    foreach (XmlNode fc_childNode in fc_childNodeList)
                                    {
                                        // Each direct child is checked for PID, WWPN and state,
                                        // and a child missing any one of the three is skipped.
                                        XmlNode PID_node = fc_childNode.Attributes.GetNamedItem("PID");
                                        XmlNode WWPN_node = fc_childNode.Attributes.GetNamedItem("WWPN");
                                        XmlNode state_node = fc_childNode.Attributes.GetNamedItem("state");

                                        if ((PID_node != null) && (WWPN_node != null) && (state_node != null))
                                        {
                                            string currentPID = PID_node.Value;
                                            string currentWWPN = WWPN_node.Value.ToUpper();
                                            string currentState = state_node.Value;

                                            localInitiatorList.Add(new Initiator(currentWWNN, currentWWPN, currentPID, currentState, true));

                                            Common.LogMessage("GetLocalInitiatorList - found FC port WWNN: " + currentWWNN 
                                                    + " WWPN: " + currentWWPN 
                                                    + " PID: " + currentPID
                                                    + " State: " + currentState);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo GetServerInfo(string strMGName, string strIPAddrList, string strUserName, string strPassword, out List<AuthGroup> serverList)
        {
            // All four inputs are checked before any native call, returning InvalidParameter with
            // a short reason for the first empty one; serverList is created first, so it is never
            // null. For each server element with an authGroup attribute, an AuthGroup is
            // initialised with the management group name and that label. It is added only when
            // Initialize returns true, and its initiators come from the server's iqn and its
            // fibrechannel ports.
            serverList = new List<AuthGroup>();

            if (String.IsNullOrEmpty(strMGName))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Empty management group name");
            }

            if (String.IsNullOrEmpty(strIPAddrList))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Empty ip address list");
            }

            if (String.IsNullOrEmpty(strUserName))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Empty username");
            }

            if (String.IsNullOrEmpty(strPassword))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Empty strPassword");
            }

            ReturnInfo ri = new ReturnInfo();

            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='getserverinfo'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, strIPAddrList, strUserName, strPassword);

                XmlDocument outDoc;
                ri = Gauche.InvokeCommand(doc, out outDoc);

                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                    if (ri.code == ReturnInfo.Code.Success)
                    {
                        // GetElementsByTagName finds server elements at any depth in the response.
                        XmlNodeList list = outDoc.DocumentElement.GetElementsByTagName("server");

                        foreach (XmlNode server in list)
                        {
                            XmlNode authGroupNode = server.Attributes.GetNamedItem("authGroup");
                            if (authGroupNode != null)
                            {
                                string strAuthGroupLabel = authGroupNode.Value;

                                //add every descriptor we find here...

                                AuthGroup agDescriptor = new AuthGroup();

                                if (agDescriptor.Initialize(strMGName, strAuthGroupLabel))
                                {
                                    XmlNode iscsiEnabledNode = server.Attributes.GetNamedItem("iscsiEnabled");
                                    XmlNode fcEnabledNode = server.Attributes.GetNamedItem("fcEnabled");
                                    XmlNode iqnNode = server.Attributes.GetNamedItem("iqn");

                                    if ((iqnNode != null) && (iscsiEnabledNode != null))
                                    {
                                        string strIqn = iqnNode.Value;
                                        string strIscsiEnabled = iscsiEnabledNode.Value;

                                        // Convert.ToBoolean accepts only "True" or "False" in any
                                        // letter case, ignoring surrounding whitespace. A value
                                        // such as "1" throws FormatException and ends the whole
                                        // call with Code.Exception, while the servers already
                                        // added stay in the list.
                                        bool bIscsiEnabled = Convert.ToBoolean(strIscsiEnabled);

                                        Initiator server_iqn = new Initiator(strIqn, bIscsiEnabled);

                                        agDescriptor.AddInitiator(server_iqn);
                                    }

                                    XmlNodeList childNodeList = server.ChildNodes;
                                    if (childNodeList != null)
                                    {
                                        foreach (XmlNode childNode in childNodeList)
                                        {
                                            if (childNode.Name == "fibrechannel")
                                            {
                                                XmlNodeList fcChildNodeList = childNode.ChildNodes;
                                                if (fcChildNodeList != null)
                                                {
                                                    foreach (XmlNode fcChildNode in fcChildNodeList)
                                                    {
                                                        if (fcChildNode.Name == "port")
                                                        {
                                                            XmlNode fcPID = fcChildNode.Attributes.GetNamedItem("PID");
                                                            XmlNode fcWWNN = fcChildNode.Attributes.GetNamedItem("WWNN");
                                                            XmlNode fcWWPN = fcChildNode.Attributes.GetNamedItem("WWPN");

                                                            // A port is added only when the server itself
                                                            // carries fcEnabled. Each FC initiator takes its
                                                            // enabled flag from that server-level attribute, and
                                                            // its state is always "operational" rather than read
                                                            // from the response.
                                                            if ((fcPID != null) && (fcWWNN != null) && (fcWWPN != null) && (fcEnabledNode != null))
                                                            {
                                                                string strFCEnabled = fcEnabledNode.Value;
                                                                bool bFcEnabled = Convert.ToBoolean(strFCEnabled);

                                                                Initiator server_fc_port = new Initiator(fcWWNN.Value, fcWWPN.Value, fcPID.Value, "operational", bFcEnabled);

                                                                agDescriptor.AddInitiator(server_fc_port);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The descriptor is added even when no initiator was found for
                                    // it.
                                    serverList.Add(agDescriptor);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        ///   Test credential.
        /// </summary>
        internal static ReturnInfo TestCredentials(string ips, string strUserName, string strPassword)
        {
            // The outcome is carried entirely by the response result; the result "80001011"
            // arrives as Code.GaucheCredentialsFailed through ParseResponseBlockForResultCode.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='testcredentials'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        ///   Test credential.
        /// </summary>
        internal static ReturnInfo TestCredentials(string ips, string strUserName, string strPassword, out string userPermissions)
        {
            // userPermissions starts empty and stays empty unless the command succeeds and the
            // response holds an adminGroup element.
            userPermissions = string.Empty;

            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument outDoc;
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='testcredentials'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                    if (ri.code == ReturnInfo.Code.Success)
                    {
                        XmlNodeList nodes = outDoc.DocumentElement.GetElementsByTagName("adminGroup");
                        if (nodes.Count > 0)
                        {
                            // Only the first adminGroup is read; if it lacks a permissions
                            // attribute, reading Value throws and the call ends with
                            // Code.Exception.
                            userPermissions = nodes[0].Attributes.GetNamedItem("permissions").Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo GetGroupInfo(ref XmlDocument outDoc, string ips, string strUserName, string strPassword, int searchDepth)
        {
            // searchDepth is sent exactly as given, and the raw response goes back through outDoc
            // for GetGroupName(XmlDocument) to read.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string attribSearchdepth = String.Format("searchdepth='{0}'", searchDepth);
                string strCommand = "<gauche version='1.0'><command method='getgroupinfo' "
                    + attribSearchdepth +
                    "></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// Get the group name from an already filled document.
        /// </summary>
        /// <param name="outDoc"></param>
        /// <returns></returns>
        internal static string GetGroupName(XmlDocument outDoc)
        {
            // Returns the name of the only group element in the document, or null when there is
            // none, there are several, or the document has no root element.
            XmlNodeList gpList = null;
            try
            {
                gpList = outDoc.DocumentElement.GetElementsByTagName("group");
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }

            if (gpList == null || gpList.Count != 1)
            {
                return null;
            }
            // A single group element without a name attribute throws from this line to the caller,
            // because it lies outside the try.
            return gpList[0].Attributes.GetNamedItem("name").Value;
        }

        /// <summary>
        /// Get the group name from the management group.
        /// </summary>
        /// <param name="ips"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>
        internal static string GetGroupName(string ips, string strUserName, string strPassword)
        {
            // Queries with searchdepth 1 and returns null on any failure, so a failed login and a
            // listing that does not hold exactly one group look the same to the caller.
            XmlDocument outDoc = null;
            ReturnInfo ri = Gauche.GetGroupInfo(ref outDoc, ips, strUserName, strPassword, 1);
            if (ri.code != ReturnInfo.Code.Success)
            {
                return null;
            }

            return GetGroupName(outDoc);
        }

        internal static ReturnInfo DiscoverUDP(ref XmlDocument outDoc, string mask, string subnet, uint waitSec)
        {
            // Sends the mask and subnet escaped as given, with the wait converted from seconds to
            // milliseconds; for example, waitSec 5 sends waitForData='5000'. No login element is
            // added, and the raw response goes to the caller through outDoc, where GetGroupIP
            // reads its nsm elements.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='discoverudp' ipmask='" + SecurityElement.Escape(mask) + "' ipsubnet='" + SecurityElement.Escape(subnet) + "' waitForData='" + (waitSec*1000).ToString() + "'></command></gauche>";
                doc.LoadXml(strCommand);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }

            return ri;
        }

        /// <summary>
        /// Get the IP addresses for a management group
        /// </summary>
        /// <param name="group">Management group name</param>
        /// <returns>IP addresses, if it is formed by N nodes, the string contains
        /// N substrings separated by ";"</returns>
        internal static string GetGroupIP(string group, string mask, string subnet, uint waitSec)
        {
            // Runs one UDP discovery and joins with ';' the ipAddress of every nsm element whose
            // systemId equals group exactly. Example: nsm entries (G1, ipA), (G2, ipB) and (G1,
            // ipC) with group G1 give "ipA;ipC", the form that AppendLoginNode splits. A failed
            // discovery gives an empty string.
            string ips = "";
            try
            {
                XmlDocument outDoc = null;
                ReturnInfo ri = Gauche.DiscoverUDP(ref outDoc, mask, subnet, waitSec);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    XmlNodeList nsmList = outDoc.DocumentElement.GetElementsByTagName("nsm");
                    foreach (XmlNode nsm in nsmList)
                    {
                        // An nsm element without systemId or ipAddress throws and stops the scan;
                        // the addresses already joined are still returned.
                        string strGroupName = nsm.Attributes.GetNamedItem("systemId").Value;

                        if (strGroupName == group)
                        {
                            string strIP = nsm.Attributes.GetNamedItem("ipAddress").Value;
                            if (!String.IsNullOrEmpty(strIP))
                            {
                                // The first address is taken as it is, so the result never starts
                                // or ends with ';'.
                                if (String.IsNullOrEmpty(ips))
                                {
                                    ips = strIP;
                                }
                                else
                                {
                                    ips = ips + ";" + strIP;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }
            return ips;
        }

        /// <summary>
        /// Get server name that is controlling a particular volume.
        /// </summary>
        /// <param name="outDoc"></param>
        /// <param name="ips"></param>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <param name="volumeName"></param>
        /// <returns></returns>
        internal static ReturnInfo GetVolumeControllingServer(ref XmlDocument outDoc, string ips, string strUserName, string strPassword, string volumeName, ref String server)
        {
            // When the response holds exactly one server element, its host and port are written
            // into server, lowercased, as host:port, or as just the host when the port is empty;
            // for example, host SrvA and port 1234 give "srva:1234". With zero or several server
            // elements, or on any failure, server keeps the value the caller passed in.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='getvolumecontrollingserver' volumename='" + SecurityElement.Escape(volumeName) + "'></command></gauche>";
                doc.LoadXml(strCommand);
                XmlNode command = doc.DocumentElement.FirstChild;

                Gauche.AppendLoginNode(ref doc, ref command, ips, strUserName, strPassword);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                    if (ri.code == ReturnInfo.Code.Success)
                    {
                        XmlNodeList nodes = outDoc.DocumentElement.GetElementsByTagName("server");
                        if (nodes.Count == 1)
                        {
                            string svr = nodes[0].Attributes.GetNamedItem("host").Value.ToLower();
                            // A missing port attribute, unlike an empty one, throws and ends the
                            // call with Code.Exception, leaving server unchanged.
                            string svrport = nodes[0].Attributes.GetNamedItem("port").Value.ToLower();
                            if (String.IsNullOrEmpty(svrport))
                            {
                                server = svr;
                            }
                            else
                            {
                                server = svr + ":" + svrport;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        internal static ReturnInfo GetServerVolumeInfo(ref XmlDocument outDoc, string server)
        {
            // Sends server as the serverip attribute, without login elements; FindVolumesSets
            // passes in the host or host:port string built by GetVolumeControllingServer.
            ReturnInfo ri = new ReturnInfo();
            try
            {
                XmlDocument doc = new XmlDocument();
                string strCommand = "<gauche version='1.0'><command method='getservervolumeinfo' serverip='" + SecurityElement.Escape(server) + "'></command></gauche>";
                doc.LoadXml(strCommand);

                ri = Gauche.InvokeCommand(doc, out outDoc);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    ri = Gauche.ParseResponseBlockForResultCode(outDoc);
                }
            }
            catch (Exception ex)
            {
                ri.code = ReturnInfo.Code.Exception;
                ri.message = ex.Message;
                Common.LogError(ex);
            }
            return ri;
        }

        /// <summary>
        /// 
        /// Find volume sets based on name
        /// 
        /// The Gauche commands used here for determining the volume combinations
        /// are based on serial numbers and associations...
        /// 
        /// we want to return a collection of volume sets that are grouped
        ///   in the same manner that they would be put together if the
        ///   end user applied a group of volumes together in the VSS snapshot
        ///   workflow.
        /// 
        /// </summary>
        internal static void FindVolumesSets(string ips, string strUserName, string strPassword, List<String> volumes, ref Dictionary<string, List<string>> volumeAssoc)
        {
            // Both dictionaries live only for one call. The cache holds one getservervolumeinfo
            // response per controlling server, so several volumes on the same server cost one
            // query. serialUniqueNameMap turns serial numbers from every cached response into
            // volume names.
            Dictionary<string, XmlDocument> serverVolInfoStructCache = new Dictionary<string, XmlDocument>();
            Dictionary<string, string> serialUniqueNameMap = new Dictionary<string, string>();

            // volumeAssoc is emptied first, so afterwards it reflects only this call's volumes.
            volumeAssoc.Clear();

            foreach(String currentVolume in volumes)
            {
                // Failures are caught per volume, so one bad volume does not stop the others, but
                // a volume whose processing throws gets no entry in volumeAssoc.
                try
                {
                    List<string> associationList = new List<string>();

                    XmlDocument doc = null;
                    string strController = "";

                    //first - find out what server controls this volume...
                    if (Gauche.GetVolumeControllingServer(ref doc, ips, strUserName, strPassword, currentVolume, ref strController).code == ReturnInfo.Code.Success)
                    {
                        //then get the volume info for that server IF we haven't done so already
                        //    this call is fairly intensive (it also gets the volumes associated)
                        //    but we should be ok as we are caching the result...
                        XmlDocument doc2 = null;

                        // A failed server query leaves that response out of the cache, so the next
                        // volume controlled by the same server queries it again.
                        if (!serverVolInfoStructCache.TryGetValue(strController, out doc2))
                        {
                            //try to get it
                            if (Gauche.GetServerVolumeInfo(ref doc2, strController).code == ReturnInfo.Code.Success)
                            {
                                serverVolInfoStructCache.Add(strController, doc2);

                                //store the unique name too
                                XmlNodeList volumeList = doc2.DocumentElement.GetElementsByTagName("volume");

                                foreach(XmlNode volume in volumeList)
                                {
                                    string volumeName = volume.Attributes.GetNamedItem("name").Value;
                                    string volumeSerial = volume.Attributes.GetNamedItem("serialNumber").Value;

                                    // Dictionary.Add throws on a serial number that is already
                                    // present, for instance the same volume seen through two
                                    // servers. The catch then drops the current volume's entry,
                                    // while the cache keeps the server's document and the serials
                                    // added before the duplicate.
                                    serialUniqueNameMap.Add(volumeSerial, volumeName);
                                }
                            }
                        }

                        //iterate every vssAssociated to build the association list

                        if (doc2 != null)
                        {
                            // Each vssAssociated element is read as a child of a volume element:
                            // its parent's name selects the volume it belongs to, and its own
                            // serialNumber identifies an associated volume.
                            XmlNodeList vssList = doc2.DocumentElement.GetElementsByTagName("vssAssociated");

                            foreach (XmlNode vss_node in vssList)
                            {
                                //naming is case sensitive...
                                string parentName = vss_node.ParentNode.Attributes.GetNamedItem("name").Value;

                                // Names are compared case-sensitively.
                                if (currentVolume == parentName)
                                {
                                    string serialNum = vss_node.Attributes.GetNamedItem("serialNumber").Value;

                                    string vssName = null;
                                    // An association whose serial has no entry in the map is
                                    // skipped. Example: volume A whose vssAssociated children
                                    // carry serials s1 and s2, mapped to B and C, gives
                                    // volumeAssoc[A] = [B, C].
                                    if(serialUniqueNameMap.TryGetValue(serialNum, out vssName))
                                    {
                                        associationList.Add(vssName);
                                    }
                                }

                            }
                        }

                    }

                    // A volume whose controlling server cannot be found still gets an entry, with
                    // an empty list; a name that appears twice in volumes throws on the second Add
                    // and is logged.
                    volumeAssoc.Add(currentVolume, associationList);
                }
                catch (Exception ex)
                {
                    Common.LogError(ex);
                }
            }

        }

    }
}

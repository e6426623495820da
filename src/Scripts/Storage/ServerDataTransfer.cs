using Mimenia.SDK.Networking;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
#if UNITY_WEBGL
#else
using System.Net.NetworkInformation;
#endif

public class zipLoader
{
    static readonly string bp = "ZIP_PASSWORD_PREFIX";
    public bool working;
    public bool doneNorm;
    const float LOADING_TIMEOUT = 10f;
    public string errorText = string.Empty;
    public Dictionary<string, string> loaded = new Dictionary<string, string>();

    public bool LoadZip(byte[] pData, string FBID)
    {
        var mem = new System.IO.MemoryStream();
        var fs = new System.IO.BinaryWriter(mem);
        fs.Write(pData);
        fs.Flush();

        mem.Position = 0;
        mem.Seek(0, System.IO.SeekOrigin.Begin);

        var zip = new Pathfinding.Ionic.Zip.ZipInputStream(mem);
        zip.Password = bp + FBID + ";";
        var entry = zip.GetNextEntry();
        var buffer = new byte[4096];

        while(entry != null)
        {
            var fname = entry.FileName;
            var mem2 = new System.IO.MemoryStream();
            Pathfinding.Ionic.Zip.StreamUtils.Copy(zip, mem2, buffer);
            mem2.Position = 0;
            mem2.Seek(0, System.IO.SeekOrigin.Begin);

            var bts = new byte[mem2.Length];
            mem2.Read(bts, 0, (int)mem2.Length);
            var text = System.Text.Encoding.UTF8.GetString(bts);
            loaded[fname.Replace(".txt", string.Empty)] = text;

            mem2.Dispose();
            entry = zip.GetNextEntry();
        }

        mem.Dispose();
        return true;
    }


    public IEnumerator save(string baseURL, string pUserID, Dictionary<string, string> pData, MessageArgs pParams)
    {
        doneNorm = false;
        byte[] bytes = getZip(pUserID, pData);
        WWWForm form = ServerDataTransfer.makeRequest(ServerModeName.SAVE, pParams);
        form.AddBinaryData("file", bytes);
        WWW www = new WWW(baseURL, form);
        yield return www;
        if(!string.IsNullOrEmpty(www.error))
            errorText = www.error;
        else
            doneNorm = true;
    }

    public IEnumerator Load(string pUrl, string FBID)
    {
        var loadingTime = 0f;
        working = true;
        loaded.Clear();

        string url = pUrl + "?rid=" + UnityEngine.Random.value.ToString();
        WWWForm form = ServerDataTransfer.makeRequest(ServerModeName.LOAD, new MessageArgs
        {
            {StoreParamName.USER,FBID },
        });
        WWW www = new WWW(url, form);

        yield return www;

        while (!www.isDone && loadingTime < LOADING_TIMEOUT)
        {
            loadingTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        doneNorm = false;
        if(!string.IsNullOrEmpty(www.error))
        {
            errorText = www.error;
            loaded.Clear();
            working = false;
        }
        else if(www.text == "-")
        {
            errorText = www.error;
            loaded.Clear();
            working = false;
            doneNorm = true;
        }
        else
        {
            if(www.text == "+") yield break;
            doneNorm = LoadZip(www.bytes, FBID);
            working = false;
        }
    }

    public byte[] getZip(string fbID, Dictionary<string, string> pData)
    {
        var mem = new System.IO.MemoryStream();
        var zip = new Pathfinding.Ionic.Zip.ZipOutputStream(mem);
        zip.CompressionLevel = Pathfinding.Ionic.Zlib.CompressionLevel.Level5;
        zip.EnableZip64 = Pathfinding.Ionic.Zip.Zip64Option.Never;
        zip.Password = bp + fbID + ";";

        foreach(var p in pData)
        {
            zip.PutNextEntry(p.Key);
            var mem2 = new System.IO.MemoryStream();
            var btIm = System.Text.Encoding.UTF8.GetBytes(p.Value != null ? p.Value : string.Empty);
            mem2.Write(btIm, 0, btIm.Length);
            mem2.Position = 0;
            Pathfinding.Ionic.Zip.StreamUtils.Copy(mem2, zip, new byte[4096]);
            mem2.Close();
        }

        zip.PutNextEntry("_fix");
        var mem3 = new System.IO.MemoryStream();
        var btx = System.Text.Encoding.UTF8.GetBytes("fix");
        mem3.Write(btx, 0, btx.Length);
        mem3.Position = 0;
        Pathfinding.Ionic.Zip.StreamUtils.Copy(mem3, zip, new byte[4096]);
        mem3.Close();

        mem.Position = 0;
        var rdr = new System.IO.BinaryReader(mem);
        var data = rdr.ReadBytes((int)mem.Length);
        zip.Close();
        mem.Close();
        return data;
    }

    public void saveToPref(string fbID, Dictionary<string, string> pData, string _key = "data")
    {
        var data = getZip(fbID, pData);
        PlayerPrefs.SetString(_key, Convert.ToBase64String(data));
    }

    public Dictionary<string, string> loadFromPref(string fbID, string _key = "data", string pFileName = "")
    {
        if(PlayerPrefs.HasKey(_key))
        {
            var sData = PlayerPrefs.GetString(_key);
            byte[] data;

            try
            {
                data = Convert.FromBase64String(sData);
            }
            catch
            {
                data = Exyll.Base64Encoder.FromBase64String(sData);
            }

            doneNorm = LoadZip(data, fbID);
            working = false;
        }
        else
        {
            loaded.Clear();
            doneNorm = false;
            working = false;
        }

        return loaded;
    }
}

namespace Mimenia.SDK.Networking
{
    public class ServerDataTransfer
    {
        public static string lastUID = string.Empty;
        public static Dictionary<string, string> lastLoadedData;
        public static string profileURI = string.Empty;
        private static MonoBehaviour _coroutiner;

        private static MonoBehaviour Coroutiner
        {
            get
            {
                if(_coroutiner == null)
                {
                    var go = new GameObject();
                    _coroutiner = go.AddComponent<MonoBase>();
                    _coroutiner.name = "ServerDataTransfers";
                }

                return _coroutiner;
            }
        }

#if UNITY_WEBGL
        public static bool isOnline
        {
            get
            {
                var cc = Network.TestConnection(true);
                return cc != ConnectionTesterStatus.Error;
            }
        }
#else
        public static bool isOnline
        {
            get
            {
                var cc = Network.TestConnection(true);
                return cc != ConnectionTesterStatus.Error;
            }
        }
#endif

        public static void SaveAsJames(string pProfileID)
        {
            Coroutiner.StartCoroutine(JamesSaver(pProfileID));
        }

        static System.Collections.IEnumerator JamesSaver(string pFBID)
        {
            yield return Coroutiner.StartCoroutine(ServerDataTransfer.getDataFromServer(pFBID));

            if(lastUID == pFBID && lastLoadedData != null && lastLoadedData.Count > 0)
            {
                yield return Coroutiner.StartCoroutine(ServerDataTransfer.SaveDataOnServer("James", lastLoadedData, new MessageArgs
                {
                    {StoreParamName.USER, "James" },
                }));
                Debug.Log("James Updated!");
            }
            else
            {
                Debug.LogError("Error loading pofile " + pFBID);
            }
        }

        public static string UIDatServer
        {
            get
            {
                if(SocialPlatforms.SocialManager.player != null && !String.IsNullOrEmpty(SocialPlatforms.SocialManager.player.FaceBookID)) return SocialPlatforms.SocialManager.player.FaceBookID;

                return string.Empty;
            }
        }

        public static WWWForm makeRequest(ServerModeName pMode, MessageArgs pParams)
        {
            string val = pMode.ToString();
            if(!pParams.ContainsKey(StoreParamName.LVL)) pParams.Add(StoreParamName.LVL, Player.Current.level.ToString());

            foreach(StoreParamName _par in Enum.GetValues(typeof(StoreParamName)))
            {
                if(pParams.ContainsKey(_par))
                {
                    val += pParams[_par];
                }
            }

            val = Tools.StringUtils.Md5Sum(val, Coroutiner.name + ServerConfig.Sole);
            WWWForm wwwform = new WWWForm();

            foreach(var p in pParams)
            {
                wwwform.AddField(p.Key.ToString(), p.Value);
            }

            wwwform.AddField("mode", pMode.ToString());
            wwwform.AddField("code", val);

            return wwwform;
        }

        public static string getCachedString(string pUserID, string pKey)
        {
            if(pUserID != lastUID)
                return string.Empty;

            if(lastLoadedData == null || !lastLoadedData.ContainsKey(pKey))
                return string.Empty;

            return lastLoadedData[pKey];
        }

        public static Dictionary<string, string> GetCachedString(string pUserID)
        {
            if(pUserID != lastUID)
                return null;
            
            return lastLoadedData;
        }

        public static IEnumerator getDataFromServer(string userId)
        {
            zipLoader z = new zipLoader();
            yield return Coroutiner.StartCoroutine(z.Load(ServerConfig.uServer + ServerConfig.uProfile, userId));

            if(z.doneNorm && z.loaded.Count > 0)
            {
                lastLoadedData = z.loaded;
                lastUID = userId;
            }
            else
            {
                lastUID = string.Empty;
                if(lastLoadedData != null) 
                    lastLoadedData.Clear();
            }
        }

        public static bool getDataFromPref(string userId, string _key = "data", string pFileName = "")
        {
            zipLoader z = new zipLoader();
            z.loadFromPref(userId, _key, pFileName);

            if(z.doneNorm)
            {
                lastLoadedData = z.loaded;
                lastUID = userId;
                return true;
            }
            else
            {
                lastUID = string.Empty;
                if(lastLoadedData != null) 
                    lastLoadedData.Clear();

                return false;
            }

        }

        public static IEnumerator SaveDataOnServer(string userId, Dictionary<string, string> profileData, MessageArgs pParams)
        {
            zipLoader z = new zipLoader();
            yield return Coroutiner.StartCoroutine(z.save(ServerConfig.uServer + ServerConfig.uProfile, userId, profileData, pParams));
        }

        public static void SaveDataOnPref(string userID, Dictionary<string, string> profileData, string _key = "data")
        {
            zipLoader z = new zipLoader();
            z.saveToPref(userID, profileData, _key);
        }

        public static IEnumerator Drop(string pUserId)
        {
            PlayerPrefs.DeleteAll();
            string url = ServerConfig.uServer + ServerConfig.uProfile;
            int _wx = 3;
            WWWForm form = ServerDataTransfer.makeRequest((ServerModeName)_wx, new MessageArgs
            {
                {StoreParamName.USER, pUserId}
            });

            WWW www = new WWW(url, form);

            yield return www;
            Application.Quit();
        }

        public static IEnumerator askProfileURI(string pUserId)
        {
            int _wx = 2;
            WWWForm form = ServerDataTransfer.makeRequest((ServerModeName)_wx, new MessageArgs
            {
                {StoreParamName.USER, pUserId}
            });
            WWW www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, form);

            yield return www;

            if(!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
                profileURI = string.Empty;
            else
                profileURI = www.text;
        }
    }
}

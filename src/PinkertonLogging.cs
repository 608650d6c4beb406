using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using UnityEngine.Assertions;
using UnityEngine;
using UnityEngine.SceneManagement;

// Convenient for access. It just forwards to the one implementation
public class PinkertonLoggerWrapper: ILogging
{
    static PinkertonLogging logger;

	public static PinkertonLogging GetPinkertonLogger(){
		if(logger == null){
			GameObject loggerObject = new GameObject("PinkertonLogger");
			GameObject.DontDestroyOnLoad(loggerObject);
			logger = loggerObject.AddComponent<PinkertonLogging>();
		}
		return logger;
	}

    public void Log(string message)
    {
        GetPinkertonLogger().Log(message);
    }

    public void Log(string message, IDictionary<string, object> content)
    {
        GetPinkertonLogger().Log(message, content);
    }

    public void LogView(string viewName)
    {
        GetPinkertonLogger().LogView(viewName);
    }
}

public class PinkertonLogging: GameViewBehaviour, ILogging
{
    private const string PINKERTON_LOG_CONTENT_PATH = "pinkerton_log_content";
    private const string PINKERTONSEQ = "PINKERTON_SEQ";

    private const string pinkertonAppId = "YOUR_APP_ID";
    private static readonly string pinkertonAddress = System.Environment.GetEnvironmentVariable("PINKERTON_LOGGING_ADDRESS") ?? "http://logging.example:" + pinkertonPort;
    private const string pinkertonPath = "/1/log_event";
    private const string pinkertonPort = "8085";
    private const float waitOnFail = 5.0f;

    private XmlSerializer serializer = new XmlSerializer(typeof(MessageSaveData));

    private int seq;

    private Queue<string> pinkertonMessageQueue;

    private bool sending;
    private float waitFor;
    
    public class MessageSaveData
    {
        [XmlArray, XmlArrayItem(ElementName = "messages")]
        public List<string> messages { get; set; }
    }

    protected override void Awake()
    {
        seq = PlayerPrefs.GetInt(PINKERTONSEQ);
        base.Awake();
        if (pinkertonMessageQueue == null)
        {
            LoadQueue();
        }
    }

    void Update()
    {

        // If not sending, check of things are in the queue
        if(!sending && (pinkertonMessageQueue.Count > 0) && Time.time > waitFor)
        {
            SendPinkertonMessage(pinkertonMessageQueue.Peek());
        }
    }

    public void Log(string message)
    {
        Log(message, new Dictionary<string, object>());
    }

    public void Log(string message, IDictionary<string, object> content)
    {
        content.Add ("_tf_msg", message);
        
        var devicePrefix = "unk_";
		#if UNITY_ANDROID
		devicePrefix = "gp_";
		#endif

		content.Add ("_tf_device", devicePrefix + LoggingHelper.GetDeviceId());
        content.Add ("_tf_ver", LoggingHelper.GetVersion());
        content.Add ("_tf_ts", (int) LoggingHelper.GetTimestamp());
        content.Add ("_tf_uid", LoggingHelper.GetUserId());
        content.Add ("_tf_session", LoggingHelper.GetSessionId());
        content.Add ("_tf_type", "_tf_app_event");
        LogPinkertonEvent(content);
    }

    public void LogView(string viewName)
    {
        Log("view_loaded", new Dictionary<string, object>() { { "tf_scene", viewName } });
    }

    private void LogPinkertonEvent(IDictionary<string, object> content)
    {
        // Gets rid of the chance of two messages with the same number
        seq ++;
        PlayerPrefs.SetInt(PINKERTONSEQ, seq);
        content.Add("_tf_nr", seq);

        // Manually create json object
        var jsonData = new JSONObject(JSONObject.Type.ARRAY);
        var jsonInner = new JSONObject();
        jsonData.Add(jsonInner);
        jsonInner.AddField("_tf_app", pinkertonAppId);
        foreach (KeyValuePair<string, object> item in content){
            jsonInner.AddField(item.Key, item.Value.ToString());
        }

        // If the queue has not loaded, load it before enqueuing
        if (pinkertonMessageQueue == null)
        {
            LoadQueue();
        }

        // Add package to queue
        pinkertonMessageQueue.Enqueue(jsonData.ToString());
        SaveQueue();

    }

    private void SendPinkertonMessage(string content)
    {
        sending = true;

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        var encoding = new System.Text.UTF8Encoding();
        byte[] bytes = encoding.GetBytes(content.ToCharArray());

        headers.Add("Content-Length", bytes.Length.ToString());
        WWW www = new WWW(pinkertonAddress + pinkertonPath, bytes, headers);
        StartCoroutine(WaitForFinish(www));
    }

    private IEnumerator WaitForFinish(WWW www)
    {
        yield return www;

        sending = false;

        if(www.error == null)
        {
            pinkertonMessageQueue.Dequeue();
            SaveQueue();
        }
        else
        {
            Debug.LogWarning("Pinkerton logging failed: " + www.error + ": " + www.text);
            waitFor = Time.time + waitOnFail;
        }
    }

    private void SaveQueue()
    {
        using(MemoryStream memoryStream = new MemoryStream()){
            var messageSaveData = new MessageSaveData();
            messageSaveData.messages = new List<string>(pinkertonMessageQueue);
            serializer.Serialize(memoryStream, messageSaveData);

            memoryStream.Flush();
            memoryStream.Position = 0;
            StreamReader streamReader = new StreamReader(memoryStream);
            var data = streamReader.ReadToEnd();
            PlayerPrefs.SetString(PINKERTON_LOG_CONTENT_PATH, data);
        }
    }

    private void LoadQueue()
    {
        string saveData = PlayerPrefs.GetString(PINKERTON_LOG_CONTENT_PATH, string.Empty);
        if(saveData.Length > 0){
            using(MemoryStream memoryStream = new MemoryStream()){
                StreamWriter streamWriter = new StreamWriter(memoryStream);
                streamWriter.Write(saveData);
                streamWriter.Flush();
                memoryStream.Position = 0;
                var messageSaveData = serializer.Deserialize(memoryStream) as MessageSaveData;

                pinkertonMessageQueue = new Queue<string>(messageSaveData.messages);
            }
        }else{
            pinkertonMessageQueue = new Queue<string>();
        }
    }

}

// Stand-in for the chat web service: each room keeps its messages, as "user: message", in memory.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;

namespace ChatService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var chatrooms = new ConcurrentDictionary<int, ConcurrentQueue<string>>();
            var app = WebApplication.Create(args);
            app.MapPost("/api/chat/PostMessage", (int chatroomId, string message, string user) => chatrooms.GetOrAdd(chatroomId, id => new ConcurrentQueue<string>()).Enqueue(user + ": " + message));
            app.MapGet("/api/chat/getmessages", (int chatroomId) => chatrooms.GetOrAdd(chatroomId, id => new ConcurrentQueue<string>()).ToArray());
            app.Run("http://localhost:26206");
        }
    }
}

/*
 * One progress record deserialized from the JSON progress lists. Complete, Progress and
 * ErrorMessage decide its state, ClientPath picks the save folder and Id fetches its file.
 */
using System;

namespace TalriVel
{
    public class UserProgress
    {
        public int Id { get; set; }
        public string username { get; set; }
        public Guid DataID { get; set; }
        public string DatasetName { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public decimal Progress { get; set; }
        public string ServerPath { get; set; }
        public string ClientPath { get; set; }
        public bool Complete { get; set; }
        public string ErrorMessage { get; set; }
    }
}

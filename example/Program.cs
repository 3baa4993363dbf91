// The phone's part in starting the app: the phone stand-in creates App, raises Launching and opens
// /MainPage.xaml, then takes the touch commands from standard input (see README.md).
using System;
using WindowsPhone;

Phone.Start(() => new VoiceRecorder.App(), Console.In);

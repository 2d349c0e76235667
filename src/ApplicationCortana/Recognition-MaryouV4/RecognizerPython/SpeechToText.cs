/*
 * Polls a two-line command file and, when asked, records one French short phrase from the
 * microphone, classifies it with IA and writes the intent and sentence to an output file.
 * SpeechToText owns a recognition client whose event handlers fill shared fields, and
 * DoTheSpeechToText starts the client and polls until a final response or an error sets the done
 * flag. A background thread replaces the client every 30 seconds. Two flags coordinate that thread
 * with DoTheSpeechToText: the swap waits while the client is in use, and recognition waits while a
 * swap is running.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.ProjectOxford.SpeechRecognition;
using System.IO;
using System.Threading;

namespace TelleNix
{
    class SpeechToText
    {
        /// <summary>
        /// Set by the final-response and error handlers; DoTheSpeechToText polls it to know when to
        /// stop the microphone.
        /// </summary>
        private bool SpeechToTextDone = false;

        private bool MicroRecoInCreation = false;
        private bool MicroRecoInUse = false;
        public MicrophoneRecognitionClient MicroReco = null;
        public string PartialResult = null;
        public string FinalResult = null;
        public string Key = null;


        public SpeechToText()
        {
            // The key is the first line of KeySpeech.txt in the current directory, and it must be
            // read before CreateReco because every client is built with it.
            StreamReader StrRead = new StreamReader(Path.Combine(Directory.GetCurrentDirectory(), "KeySpeech.txt"));
            Key = StrRead.ReadLine();
            StrRead.Close();

            CreateReco();

            // Started after CreateReco so the first swap has an existing client to dispose. The
            // thread loops forever, so Main ends the process with Environment.Exit.
            Thread th = new Thread(disposeAndCreateReco);
            th.Start();


        }
        void ErrorAction(object sender, SpeechErrorEventArgs e)
        {

            Console.WriteLine(e.SpeechErrorText, e.SpeechErrorCode);
            Console.WriteLine("there0");
            SpeechToTextDone = true;
        }
        void PartialRecognitionAction(object sender, PartialSpeechResponseEventArgs e)
        {

            // Each partial response clears the flag again, so recognition continues while speech
            // is still coming in.
            SpeechToTextDone = false;
            Console.WriteLine(e.PartialResult);
            PartialResult = e.PartialResult;

        }

        void FinalRecognitionAction(object sender, SpeechResponseEventArgs e)
        {
            // The final text is the last partial result, not the text carried by this event, so it
            // stays null when no partial response arrived.
            FinalResult = PartialResult;
            if (FinalResult == null) Console.WriteLine("resultat final: string null");
            SpeechToTextDone = true;
        }
        public string DoTheSpeechToText()
        {
            SpeechToTextDone = false;
            PartialResult = null;
            FinalResult = null;
            MicroRecoInUse = true;
            // Waits out any client swap in progress so MicroReco is not the instance being
            // disposed.
            while (MicroRecoInCreation)
            {
                Thread.Sleep(50);
            }


            MicroReco.StartMicAndRecognition();
            // Checks every 500 ms and returns only after the final-response or error handler sets
            // the flag.
            while (!(SpeechToTextDone))
            {

                Thread.Sleep(500);
            }
            

            MicroReco.EndMicAndRecognition();
            MicroRecoInUse = false;
            return FinalResult;
        }

        void CreateReco()
        {
            // ShortPhrase mode with the "fr-FR" locale; the replacement clients use the same
            // settings.
            MicroReco = SpeechRecognitionServiceFactory.CreateMicrophoneClient(SpeechRecognitionMode.ShortPhrase, "fr-FR", Key);


            MicroReco.OnPartialResponseReceived += PartialRecognitionAction;

            MicroReco.OnResponseReceived += FinalRecognitionAction;
            MicroReco.OnConversationError += ErrorAction;
        }

        public void disposeAndCreateReco()
        {
            while (true)
            {
                Thread.Sleep(30000);

                // The new client is built and wired before waiting, so the window in which
                // MicroReco is being replaced covers only the dispose and the assignment.
                MicrophoneRecognitionClient newMicroReco = SpeechRecognitionServiceFactory.CreateMicrophoneClient(SpeechRecognitionMode.ShortPhrase, "fr-FR", Key);
                newMicroReco.OnPartialResponseReceived += PartialRecognitionAction;
                newMicroReco.OnResponseReceived += FinalRecognitionAction;
                newMicroReco.OnConversationError += ErrorAction;
                
                while (MicroRecoInUse)
                {
                    Thread.Sleep(50);
                }
                MicroRecoInCreation = true;
                MicroReco.Dispose();
                MicroReco = newMicroReco;
                Console.WriteLine("MicroReco Updated.");
                MicroRecoInCreation = false;
            }



        }

        static void Main(string[] args)
        {
            SpeechToText recognizer = new SpeechToText();
            IA ia = new IA(null);
            // Without two arguments, built-in paths are used for the command file and the output
            // file.
            if (args.Length < 2)
            {
                args = new string[2];
                args[0] = @"C:\Users\jdoe\Documents\TFS\PriroLio\BetterRecognizerPython\CommandsRecognizer.txt";
                args[1] = @"C:\Users\jdoe\Documents\TFS\PriroLio\BetterRecognizerPython\RecognizedSpeech.txt";

            }
            string buffer;
            Boolean MaryouStop = false;
            List<string> val = new List<string>();
            if (args.Length >= 2)
            {
                while (MaryouStop == false)
                {
                    try
                    {
                        Thread.Sleep(50);
                        StreamReader SRead = new StreamReader(args[0]);
                        val.Clear();
                        while ((buffer = SRead.ReadLine()) != null)
                        {
                            val.Add(buffer);
                        }

                        SRead.Close();
                        // Line one "1" means stop, and line two "1" requests a recognition. A file
                        // with fewer lines throws here, and the catch below logs the error so the
                        // poll is retried.
                        if (val[0] == "1")
                        {
                            MaryouStop = true;
                        }
                        if (MaryouStop == false)
                        {
                            if (val[1] == "1")
                            {

                                string command = null;
                                string sentence = recognizer.DoTheSpeechToText();
                                // When nothing was recognised, the output gets "@" as its command
                                // and an empty sentence.
                                if (sentence == null)
                                {

                                    command = "@"; sentence = "";

                                }
                                else
                                {
                                    ia.DetermineIaResponse(sentence);
                                    // Takes the first intent in the IA result's intent array as
                                    // the command.
                                    command = ia.LastIaResult.intents[0].intent;

                                }


                                // Overwrites the output file in ISO-8859-1: line one holds the
                                // command, line two the sentence.
                                using (StreamWriter SWrite = new StreamWriter(args[1], false, System.Text.Encoding.GetEncoding("iso-8859-1")))
                                {

                                    SWrite.WriteLine(command);
                                    SWrite.WriteLine(sentence);
                                    SWrite.Close();
                                    sentence = null;
                                }


                                // Resets both flags to "0" so the same request is not processed
                                // again on the next poll.
                                using (StreamWriter SWrite = new StreamWriter(args[0]))
                                {
                                    SWrite.WriteLine("0");
                                    SWrite.WriteLine("0");
                                    /// Flush the content of the file 
                                    SWrite.Close();
                                }

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }

                // On stop, the file is reset to "0","0" so a later run does not stop at once.
                using (StreamWriter SWrite = new StreamWriter(args[0]))
                {
                    SWrite.WriteLine("0");
                    SWrite.WriteLine("0");
                    /// Flush the content of the file 
                    SWrite.Close();
                }

            }
            // Environment.Exit is needed to end the process, because the client-refresh thread
            // never returns on its own.
            recognizer.MicroReco.Dispose();
            Environment.Exit(0);
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Threading;
using System.Timers;

using QuartzTypeLib;



namespace PelbeTro.Project.Design.Animation
{
    /// <summary>
    /// MP3 playback through a DirectShow filter graph. The graph and its interfaces are static, so
    /// every instance controls the same single stream.
    /// </summary>
    public class csSound
    {

        //les variables MP3        

        bool isInPause = false;        

        //Permettent au MediaPlayer de lancer la lecture d'un MP3

        string fichier;
        Thread MusicThread;        

        //"QuartzTypeLib" doit etre ajouté dans les références. Il se trouve dans DirectX
        static IMediaControl mp3control;

        ///Permet de stopper, faire une pause ou déplacer dans le MP3
        static IMediaPosition mp3position;

        //Contient l'instance actuelle du MP3
        static FilgraphManager graphManager;

        static readonly object playLock = new object();


        public csSound()
        {

        }

        /// <summary>
        /// Retourne la longueur du MP3
        /// </summary>
        public double longueur()
        {
            // Throws if no file has been loaded yet.
            return mp3position.Duration;
        }

        public void Loadmp3(string args)
        {
            // Each load builds a new graph and replaces the static references, so later calls act
            // on the newest file.
            if (mp3control != null)
            {
                mp3control.Stop();
            }
            if (graphManager != null && Marshal.IsComObject(graphManager))
            {
                Marshal.ReleaseComObject(graphManager);
            }
            graphManager = new FilgraphManagerClass();

            mp3position = (IMediaPosition)graphManager;
            mp3control = (IMediaControl)graphManager;

            //Charge le mp3 du fichier 'args'
            mp3control.RenderFile(args);

        }
       
        /// <summary>
        /// Lecture d'un mp3
        /// </summary>
        private void PlayAMp3(string args)
        {
            lock (playLock)
            {
                //Charge le MP3
                Loadmp3(args);

                //Indique qu'on peut lancer le MP3 maintenant !
                mp3control.Run();
            }
        }

        public void PlayMp3()
        {
            // Throws if fichier was never set.
            if (fichier.Length > 0)
            {
                 PlayAMp3(fichier);                    
            }
        }

        /// <summary>
        /// Appele la fonction PlayAMp3 dans un thread, pour éviter les ralentissements
        /// </summary>
        public void PlayMp3InThread(string fileName)
        {
            fichier = fileName;
            MusicThread = new Thread(new ThreadStart(PlayMp3));
            MusicThread.Start();

            //la fonction doit aussi etre lancé hors du thread
            //sinon la lecture du MP3 ne ce lance pas.
            PlayMp3();
        }

        public void StopMp3Thread()
        {
            if (mp3control != null)
            {
                mp3control.Stop();
            }
        }

        /// <summary>
        /// Pause ou reprise du MP3
        /// </summary>
        public void Pause()
        {                      
            // Si on ne souhaite pas le mettre en pause                                          
            if (isInPause == false)
            {
                // et qu'il existe
                if (mp3control != null)
                {
                    // On le met en pause
                    mp3control.Pause();                    
                }                              
            }
            // Si on souhaite le remettre en marche
            else
            {
                // On informe que l'on doit relancé le MP3
                if (mp3control != null)
                {
                    mp3control.Run();
                }
            }

            // On inverse l'état du MP3 (en lecture / en pause)
            if (mp3control != null)
            {
                isInPause = !isInPause;
            }
        }

        /// <summary>
        /// Only raises the volume when it is below 0. DirectShow volume runs from -10000 to 0
        /// hundredths of a decibel.
        /// </summary>
        public void Inc_Volume()
        {
            IBasicAudio basic = graphManager as IBasicAudio;
            if (basic != null && basic.Volume < 0)
            {
                basic.Volume = System.Math.Min(basic.Volume + 10, 0);
            }
        }

        /// <summary>
        /// Only lowers the volume while it is above -10000.
        /// </summary>
        public void Dec_Volume()
        {
            IBasicAudio basic = graphManager as IBasicAudio;
            if (basic != null && basic.Volume > -10000)
            {
                basic.Volume = System.Math.Max(basic.Volume - 10, -10000);
            }
        }
    }
}

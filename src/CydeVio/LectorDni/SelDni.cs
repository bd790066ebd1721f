/*
 * Builds one button for each identity document of group 0. A tap shows the wait indicator and asks
 * Pasarela.enAlta with that document's TipoDni number. Only when enAlta gives true does it open
 * Captura with TipoGrupoDoc 0 and the button's index as nInfoDoc.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace CydeVio.LectorDni
{
    /// <summary>
    /// Elige el documento de identidad que se va a capturar: un botón por cada uno del grupo 0.
    /// </summary>
    [Activity(Label = "SelDni", Theme = "@android:style/Theme.NoTitleBar")]
    public class SelDni : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SelDni);
            LinearLayout LinearLayoutSelDni = (LinearLayout)FindViewById(Resource.Id.LinearLayoutSelDni);
            for (int i = 0; i < DocItem.Grupos[0].Length; i++)
            {
                // A fresh copy on each pass, because the handler captures it; capturing the loop
                // variable i would give every button its final value, 4 here.
                int nInfoDoc = i;
                Button ButtonDoc = new Button(this);
                ButtonDoc.Text = DocItem.Grupos[0][i].Nombre;
                ButtonDoc.Click += async (sender, e) =>
                {
                    Comun.ShowWait();
                    if (await Pasarela.enAlta((int)DocItem.Grupos[0][nInfoDoc].TipoDni))
                    {
                        Comun.ShowWaitClose();
                        Intent sintent = new Intent(this, typeof(Captura));
                        sintent.PutExtra("TipoGrupoDoc", 0);
                        sintent.PutExtra("nInfoDoc", nInfoDoc);
                        StartActivity(sintent);
                    }
                    // Runs after both branches, so the wait indicator also closes when enAlta
                    // gives false.
                    Comun.ShowWaitClose();
                };
                LinearLayoutSelDni.AddView(ButtonDoc);
            }
        }
    }
}

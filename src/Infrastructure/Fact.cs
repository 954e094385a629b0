/*
 * A boolean recomputed from its predicate on every read. It raises a change for Value whenever the
 * observed object raises any PropertyChanged, so bindings query it again.
 */
using System;
using System.ComponentModel;

namespace brataVia.Infrastructure
{
  
 public class Fact: INotifyPropertyChanged
 {
       private readonly Func<bool> mPredicate;

       public Fact(INotifyPropertyChanged observable, Func<bool> predicate)
       {
           mPredicate = predicate;
           observable.PropertyChanged += (sender, args) =>
                                 PropertyChanged(this, new PropertyChangedEventArgs("Value"));
       }

    
       public bool Value
       {
           get
           {
               return mPredicate();
           }
       }

       /// <summary>
       /// Starts with an empty handler, so raising it needs no null check.
       /// </summary>
       public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
 }
}

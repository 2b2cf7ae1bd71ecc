/*
 * Holds the pressed state of the three mouse buttons as a value with field-wise equality and
 * hashing, so two snapshots can be compared with == to see whether anything changed.
 */
namespace SteinkraftXNA.Framework {
  public class MouseBtns {
    public bool Lmb;
    public bool Mmb;
    public bool Rmb;

    public MouseBtns() : this(false, false, false) {
    }

    public MouseBtns(bool lmb, bool mmb, bool rmb) {
      Lmb = lmb;
      Mmb = mmb;
      Rmb = rmb;
    }

    public bool NonePressed() {
      return !Lmb && !Mmb && !Rmb;
    }

    public bool Equals(MouseBtns other) {
      return other.Lmb.Equals(Lmb) && other.Mmb.Equals(Mmb) && other.Rmb.Equals(Rmb);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) {
        return false;
      }

      // Requires an exact type match, so an instance of a derived class never equals a MouseBtns.
      if (obj.GetType() != typeof (MouseBtns)) {
        return false;
      }

      return Equals((MouseBtns) obj);
    }

    public override int GetHashCode() {
      int result = Lmb.GetHashCode();
      result = (result*397) ^ Mmb.GetHashCode();
      result = (result*397) ^ Rmb.GetHashCode();
      return result;
    }

    public static bool operator ==(MouseBtns left, MouseBtns right) {
      // object.Equals handles the null and same-reference cases before calling the override, so
      // two nulls compare equal.
      return Equals(left, right);
    }

    public static bool operator !=(MouseBtns left, MouseBtns right) {
      return !Equals(left, right);
    }
  }
}

-- The omni-channel database (connect_database_omni_channel): the tables and functions ConnectDataPostgree uses.
-- Values arrive as parameters of unspecified type, so the functions take text.

CREATE TABLE IF NOT EXISTS public.zalo_oa (
    stt serial PRIMARY KEY,
    oa_id text NOT NULL,
    app_id text,
    update_time timestamp NOT NULL DEFAULT now(),
    access_token text,
    refresh_token text,
    secret_key text,
    time_expires_in integer,
    notification_private boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS public.fd_message_ticket (
    id_ticket text PRIMARY KEY,
    id_message_max bigint NOT NULL,
    update_time timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS public.zalo_message_webhook (
    id bigserial PRIMARY KEY,
    event_name text,
    app_id text,
    sender_id text,
    recipient_id text,
    message_quote_msg_id text,
    message_attachments jsonb,
    message_text text,
    message_msg_id text,
    final_message_id text,
    final_user_id text,
    final_oa_id text,
    final_update_time timestamp
);

-- Replies sent from Joget, one row per message id.
CREATE TABLE IF NOT EXISTS public.zalo_result_reply (
    id_message text PRIMARY KEY,
    result_reply text,
    update_time timestamp NOT NULL DEFAULT now()
);

-- Updates the account with that oa_id, or adds it; answers which it did.
CREATE OR REPLACE FUNCTION public.omni_channel_zalo_insert_or_update_oa_token(
    p_oa_id text, p_app_id text, p_access_token text, p_refresh_token text, p_secret_key text)
RETURNS text LANGUAGE plpgsql AS $$
BEGIN
    UPDATE public.zalo_oa
       SET app_id = p_app_id, access_token = p_access_token, refresh_token = p_refresh_token,
           secret_key = p_secret_key, update_time = now()
     WHERE oa_id = p_oa_id;
    IF FOUND THEN
        RETURN 'updated';
    END IF;
    INSERT INTO public.zalo_oa (oa_id, app_id, access_token, refresh_token, secret_key)
    VALUES (p_oa_id, p_app_id, p_access_token, p_refresh_token, p_secret_key);
    RETURN 'inserted';
END $$;

-- Keeps the ticket's last message id; answers "id_ticket,id_message".
CREATE OR REPLACE FUNCTION public.insert_message_last_of_ticket(p_id_ticket text, p_id_message text)
RETURNS text LANGUAGE sql AS $$
    INSERT INTO public.fd_message_ticket (id_ticket, id_message_max, update_time)
    VALUES (p_id_ticket, p_id_message::bigint, now())
    ON CONFLICT (id_ticket) DO UPDATE SET id_message_max = EXCLUDED.id_message_max, update_time = now()
    RETURNING id_ticket || ',' || id_message_max;
$$;

-- Records a reply; answers "inserted", or "existed" when that message was already recorded.
CREATE OR REPLACE FUNCTION public.omni_channel_zalo_insert_result_reply_zalo(p_id_message text, p_result_reply text)
RETURNS text LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO public.zalo_result_reply (id_message, result_reply) VALUES (p_id_message, p_result_reply)
    ON CONFLICT (id_message) DO NOTHING;
    RETURN CASE WHEN FOUND THEN 'inserted' ELSE 'existed' END;
END $$;

-- Answers "existed" only when a reply with that message id was recorded, "absent" otherwise.
CREATE OR REPLACE FUNCTION public.omni_channel_zalo_check_id_message(p_id_message text)
RETURNS text LANGUAGE sql AS $$
    SELECT CASE WHEN EXISTS (SELECT FROM public.zalo_result_reply WHERE id_message = p_id_message)
                THEN 'existed' ELSE 'absent' END;
$$;

-- Answers "user,oa,message id" of the newest webhook message between the user and the account, NULL if none.
CREATE OR REPLACE FUNCTION public.omni_channel_zalo_get_id_message(p_id_user text, p_id_oa text)
RETURNS text LANGUAGE sql AS $$
    SELECT final_user_id || ',' || final_oa_id || ',' || final_message_id
      FROM public.zalo_message_webhook
     WHERE final_user_id = p_id_user AND final_oa_id = p_id_oa
     ORDER BY final_update_time DESC, id DESC
     LIMIT 1;
$$;
